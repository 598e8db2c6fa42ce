/*
 * Two cross-recess variants, type H and type Z.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal enum CrossRecessType
    {
        TypeH,
        TypeZ
    }
}
