// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Declares only some members of SolidWorks' SketchManager interface, with no behavior. The
    /// real interface has many more members, and nothing here sketches anything unless an
    /// implementing object does it.
    /// </summary>
    public interface SketchManager
    {
        SketchPicture InsertSketchPicture(string FileName);
        bool SketchOffset2(double Offset, bool BothDirections, bool Chain, int CapEnds, int MakeConstruction, bool AddDimensions);
        bool SketchUseEdge3(bool Chain, bool InnerLoops);
        Sketch ActiveSketch { get; }
        bool AddToDB { get; set; }
        SketchSegment Create3PointArc(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X3, double Y3, double Z3);
        SketchSegment CreateArc(double XC, double YC, double Zc, double X1, double Y1, double Z1, double X2, double Y2, double Z2, int Direction);
        SketchSegment CreateCenterLine(double X1, double Y1, double Z1, double X2, double Y2, double Z2);
        SketchSegment CreateCircleByRadius(double XC, double YC, double Zc, double Radius);
        object CreateCornerRectangle(double X1, double Y1, double Z1, double X2, double Y2, double Z2);
        SketchSegment CreateEllipse(double XC, double YC, double Zc, double XMajor, double YMajor, double ZMajor, double XMinor, double YMinor, double ZMinor);
        SketchSpline CreateEquationSpline2(string XExpression, string YExpression, string ZExpression, string RangeStart, string RangeEnd, bool IsAngleRange, int RotationAngle, int XOffset, int YOffset, bool LockStart, bool LockEnd);
        SketchSegment CreateLine(double X1, double Y1, double Z1, double X2, double Y2, double Z2);
        SketchPoint CreatePoint(double X, double Y, double Z);
        bool DisplayWhenAdded { get; set; }
        void Insert3DSketch(bool UpdateEditRebuild);
        void InsertSketch(bool UpdateEditRebuild);
    }
}
