/*
 * Declares one enum numbered 1 to 3 with no zero member; its attributes place it in the same
 * type-equivalence scope as the other enums.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("57D415A4-C86B-4423-B42B-13103FC705EE"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDimXpertChamferInstanceStyle_e")]
  public enum swDetailingDimXpertChamferInstanceStyle_e
  {
    swDetailingDimXpertChamferNone = 1,
    swDetailingDimXpertChamferTyp = 2,
    swDetailingDimXpertChamferInstance = 3
  }
}
