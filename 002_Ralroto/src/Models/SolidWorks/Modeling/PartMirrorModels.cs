/*
 * Mirror actions for parts, and whether bodies or features are mirrored.
 */
namespace ralroto.Models.SolidWorks.Modeling;

internal enum PartMirrorAction
{
    Create,
    Delete
}

internal enum PartMirrorScope
{
    Bodies,
    Features
}
