/*
 * Declares one enum of two values, 1 and 2; any other int cast to it, including 0, is not a named
 * member.
 */
namespace SolidWorks.Interop.swconst
{
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  [Guid("CEA6AA12-6FF4-4DE6-9677-547607C76335"), TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDetailingDimXpertChamferStyle_e")]
  public enum swDetailingDimXpertChamferStyle_e
  {
    swDetailingDimXpertChamferDistDist = 1,
    swDetailingDimXpertChamferDistAngle = 2
  }
}
