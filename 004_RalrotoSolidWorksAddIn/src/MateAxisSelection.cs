/*
 * Records which of the X, Y and Z axes are mated, and answers the same question by origin plane
 * index. Index 0 is paired with Z, index 1 with Y and index 2 with X, which matches the axis
 * normal to the plane named by each constant.
 */
namespace Ralroto.SolidWorksAddIn {
    internal sealed class MateAxisSelection {
        private const int FrontPlaneIndex = 0;
        private const int TopPlaneIndex = 1;
        private const int RightPlaneIndex = 2;

        public MateAxisSelection(bool isXMated, bool isYMated, bool isZMated) {
            IsXMated = isXMated;
            IsYMated = isYMated;
            IsZMated = isZMated;
        }

        public bool IsXMated {
            get;
        }

        public bool IsYMated {
            get;
        }

        public bool IsZMated {
            get;
        }

        public bool IsPlaneMated(int originPlaneIndex) {
            switch (originPlaneIndex) {
                case FrontPlaneIndex:
                    return IsZMated;
                case TopPlaneIndex:
                    return IsYMated;
                case RightPlaneIndex:
                    return IsXMated;
                default:
                    // Any other index counts as not mated.
                    return false;
            }
        }
    }
}
