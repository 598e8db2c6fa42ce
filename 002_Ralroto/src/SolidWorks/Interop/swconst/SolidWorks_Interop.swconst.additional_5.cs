/*
 * Declares a two-member enum numbered from 1, so Enum.IsDefined returns false for 0 and for any
 * value above 2.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.InteropServices;

  [Guid("7213FA9F-D9E7-49A8-841F-225AFD52B56B"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingForeshortenedDiameterStyle_e")]
  public enum swDetailingForeshortenedDiameterStyle_e
  {
    swForeshortenedStyleDoubleArrowhead = 1,
    swForeshortenedStyleZigZagLeader = 2
  }
}
