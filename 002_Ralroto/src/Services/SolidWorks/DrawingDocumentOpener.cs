/*
 * Signature of a callback that opens the document at a path in an SldWorks session and returns its
 * ModelDoc2.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    internal delegate ModelDoc2 DrawingDocumentOpener(SldWorks application, string path);
}
