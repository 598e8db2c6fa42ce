/*
 * Six profile shapes for a nail head.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal enum NailHeadProfileShape
    {
        Disc,
        Washer,
        Cone,
        Cup,
        Spring,
        RoundUpset
    }
}
