/*
 * Declares one int-based enum with the values 1 and 2 and no zero member, so its default value has
 * no name.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;

  [Guid("F9E080B8-D757-415A-B07E-5AC7B600AE85"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDimXpertSlotStyle_e")]
  public enum swDetailingDimXpertSlotStyle_e
  {
    swDetailingDimXpertSlotCenter = 1,
    swDetailingDimXpertSlotOverall = 2
  }
}
