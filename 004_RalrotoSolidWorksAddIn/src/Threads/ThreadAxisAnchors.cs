/*
 * Holds the faces that locate a thread's axis: the cylinder, the start and end faces, and a flag
 * telling whether the end is open.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadAxisAnchors
    {
        public ThreadAxisAnchors(Face2 cylinder, Face2 startFace, Face2 endFace, bool isEndOpen)
        {
            Cylinder = cylinder;
            StartFace = startFace;
            EndFace = endFace;
            IsEndOpen = isEndOpen;
        }

        public Face2 Cylinder { get; }
        public Face2 StartFace { get; }
        public Face2 EndFace { get; }
        public bool IsEndOpen { get; }

        /// <summary>
        /// Only the cylinder and start face are checked, so anchors with a null end face still
        /// count as usable.
        /// </summary>
        public bool HasAxisFaces
        {
            get { return Cylinder != null && StartFace != null; }
        }
    }
}
