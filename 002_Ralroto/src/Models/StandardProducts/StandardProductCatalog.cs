/*
 * Choices for when a standard product already exists, and the statuses of replacing components
 * with a standard product.
 */
namespace ralroto.Models.StandardProducts
{
    internal enum ExistingStandardProductChoice
    {
        Cancel,
        OpenExisting,
        CreateNew
    }

    internal enum StandardProductReplacementStatus
    {
        Ready,
        Replaced,
        SolidWorksNotRunning,
        AssemblyNotOpen,
        ComponentsNotFound,
        MixedSelection,
        NestedComponent,
        NotPart,
        SameProduct,
        UnsupportedProduct,
        Failed
    }
}
