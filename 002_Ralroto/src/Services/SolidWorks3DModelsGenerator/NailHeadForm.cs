/*
 * Ten nail head forms, from circular flat through brad oval.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal enum NailHeadForm
    {
        CircularFlat,
        Countersunk,
        Cup,
        LostRound,
        Clout,
        ExtraLargeFlat,
        Spring,
        Washer,
        LostOval,
        BradOval
    }
}
