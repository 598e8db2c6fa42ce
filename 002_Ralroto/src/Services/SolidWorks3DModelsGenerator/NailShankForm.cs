/*
 * Nail shank forms: plain, grooved or square twisted.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal enum NailShankForm
    {
        Plain,
        Grooved,
        SquareTwisted
    }
}
