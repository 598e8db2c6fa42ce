/*
 * Lists six kinds of target that a part view link can refer to.
 */
namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal enum PartViewLinkKind
    {
        ViewModel,

        Drawing,

        SheetModel,

        AttachedComponent,

        Dimension,

        NativeExpression
    }
}
