/*
 * Declares four legacy table kinds and a progress sink with start, report and complete calls.
 */
namespace ralroto.Services.SolidWorks
{
    internal enum DrawingLegacyTableKind
    {
        Stamp,
        Tolerance,
        Weld,
        Revision,
    }

    internal interface INewDrawingProgress
    {
        void Start(int maximum);
        bool Report(int value);
        void Complete();
    }
}
