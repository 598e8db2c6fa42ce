/*
 * Declares one contiguous enum running 0 through 8, with the zero member as its default; its Guid
 * and TypeIdentifier keep it equivalent to matching declarations elsewhere.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("B47AA95E-547C-444C-8A0F-C0AA015B2716"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDimTrailingZero_e")]
  public enum swDetailingDimTrailingZero_e
  {
    swDimSmartTrailingZeroes = 0,
    swDimShowTrailingZeroes = 1,
    swDimRemoveTrailingZeroes = 2,
    swDimStandardTrailingZeroes = 3,
    swDimRemoveOnlyOnZero = 4,
    swDimSameAsSource = 5,
    swDimSameAsDocumentDimension = 6,
    swDimSameAsDocumentTolerance = 7,
    swDimSameAsDimension = 8
  }
}
