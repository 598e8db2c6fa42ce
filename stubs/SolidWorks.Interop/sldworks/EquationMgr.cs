// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface EquationMgr
    {
        int Add2(int Index, string Equation, bool Solve);
        bool AutomaticRebuild { get; set; }
        bool AutomaticSolveOrder { get; set; }
        int EvaluateAll();
    }
}
