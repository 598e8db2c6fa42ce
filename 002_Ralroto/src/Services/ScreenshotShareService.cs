using System;
using System.IO;
using System.Security;

using Ralroto.SolidWorksAddIn;

namespace ralroto.Services;

/// <summary>
/// Performs the file operations for screenshot editing and export.
/// </summary>
internal static class ScreenshotShareService
{
    /// <summary>
    /// Load an in-memory image copy without holding a handle to the file.
    /// </summary>
    public static System.Drawing.Image? LoadImage(string path)
    {
        // The whole file is read first, so no file handle stays open. The stream is not disposed
        // because GDI+ needs it for as long as the image lives.
        try { var buffer = new MemoryStream(File.ReadAllBytes(path), writable: false); return System.Drawing.Image.FromStream(buffer); }
        catch (Exception exception) when (IsExpectedFileException(exception)) { System.Diagnostics.Trace.TraceWarning("[SCREENSHARE-101] The screenshot could not be read: " + exception.Message); return null; }
    }

    /// <summary>
    /// Save an editor-produced PNG. The caller retains and disposes the image.
    /// </summary>
    public static bool SaveEditedImage(System.Drawing.Image image, string path)
    {
        if (image is null || string.IsNullOrWhiteSpace(path)) return false;
        // ExternalException covers GDI+ save failures, which are not file exceptions.
        try { image.Save(path, System.Drawing.Imaging.ImageFormat.Png); return true; }
        catch (Exception exception) when (IsExpectedFileException(exception) || exception is System.Runtime.InteropServices.ExternalException) { System.Diagnostics.Trace.TraceWarning("[SCREENSHARE-102] The edited screenshot was not saved: " + exception.Message); return false; }
    }

    /// <summary>
    /// First message line with the current source name for the editor title.
    /// </summary>
    public static string GetEditorTitle(ScreenshotShareRequest? request)
    {
        if (request is null) return "";
        var message = request.DraftText ?? "";
        // Example: draft "Fix bolt\nmore" and source "a.sldprt" give "Fix bolt — a.sldprt"; with
        // no first line, only the file name is returned.
        var separator = message.IndexOfAny(new[] { '\r', '\n' });
        var firstLine = (separator < 0 ? message : message.Substring(0, separator)).Trim();
        var fileName = (request.SourceName ?? "").Trim();
        if (firstLine.Length == 0) return fileName;
        return fileName.Length == 0 ? firstLine : firstLine + " — " + fileName;
    }

    /// <summary>
    /// ArgumentException and NotSupportedException cover malformed or unsupported paths; all other
    /// exceptions propagate.
    /// </summary>
    private static bool IsExpectedFileException(Exception exception) =>
        exception is IOException || exception is UnauthorizedAccessException || exception is SecurityException ||
        exception is ArgumentException || exception is NotSupportedException;
}
