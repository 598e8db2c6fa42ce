/*
 * Declares one enum whose names share values, 1 for SideBySide and OnRight and 2 for AboveAndBelow
 * and OnTop, so ToString may yield either name of a pair.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;

  [Guid("455DE8A0-C27B-4010-BA6A-551686850A3A"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDualDimPosition_e")]
  public enum swDetailingDualDimPosition_e
  {
    swDualDimensionsSideBySide = 1,
    swDualDimensionsAboveAndBelow = 2,
    swDualDimensionsOnRight = 1,
    swDualDimensionsOnTop = 2,
    swDualDimensionsOnLeft = 3,
    swDualDimensionsOnBottom = 4
  }
}
