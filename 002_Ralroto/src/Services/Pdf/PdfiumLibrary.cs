/*
 * Runs every PDFium call under one process-wide lock and initializes the native engine on first
 * use. On Windows it first loads pdfium.dll from a folder named for the process architecture
 * beside the assembly. Load and initialization failures become PdfDocumentException with
 * EngineUnavailable and codes PDFIUM-001 or PDFIUM-002. PdfDocumentException prefixes its message
 * with the bracketed error code.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal static class PdfiumLibrary
    {
        /// <summary>
        /// A single lock guards both the one-time initialization and every native call.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static bool _isInitialized;

        public static T Run<T>(Func<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Because the action runs while the lock is held, native calls never overlap, and a
            // long action delays all others.
            lock (SyncRoot)
            {
                EnsureInitialized();
                return action();
            }
        }

        /// <summary>
        /// Adapts a void action to the generic overload, so it gets the same locking and
        /// initialization.
        /// </summary>
        public static void Run(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            Run<bool>(delegate
            {
                action();
                return true;
            });
        }

        private static void EnsureInitialized()
        {
            // Read under SyncRoot, so initialization runs once. If loading or initialization
            // throws, the flag stays false and the next Run tries again.
            if (_isInitialized)
            {
                return;
            }

            LoadNativeLibrary();
            try
            {
                PdfiumNative.LibraryConfig config = new PdfiumNative.LibraryConfig();
                config.Version = 2;
                PdfiumNative.FPDF_InitLibraryWithConfig(ref config);
            }
            catch (Exception exception) when (exception is DllNotFoundException ||
                exception is EntryPointNotFoundException || exception is BadImageFormatException)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.EngineUnavailable,
                    "PDFIUM-002",
                    "Could not initialize the PDF engine. " + exception.Message,
                    exception);
            }

            _isInitialized = true;
        }

        private static void LoadNativeLibrary()
        {
            // kernel32 is Windows only; under Mono pdfium.dll resolves through the dllmap in RALROTO's .config file.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return;
            }

            // A nonzero module handle means the library loaded; otherwise the Win32 error text is
            // added to the exception.
            if (PdfiumNative.LoadLibrary(GetNativeLibraryPath()) != IntPtr.Zero)
            {
                return;
            }

            string message = new Win32Exception(Marshal.GetLastWin32Error()).Message;
            throw new PdfDocumentException(
                PdfFailureReason.EngineUnavailable,
                "PDFIUM-001",
                "Could not load the PDF engine from " + GetArchitectureFolder() + ". " + message);
        }

        private static string GetNativeLibraryPath()
        {
            // For an x64 process this gives <assembly folder>\x64\pdfium.dll. A null directory
            // becomes an empty string, which leaves a relative path.
            return Path.Combine(
                Path.GetDirectoryName(typeof(PdfiumLibrary).Assembly.Location) ?? "",
                GetArchitectureFolder(),
                "pdfium.dll");
        }

        private static string GetArchitectureFolder()
        {
            // Any architecture other than X86 and Arm64, including 32-bit Arm, falls back to the
            // x64 folder.
            switch (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture)
            {
                case System.Runtime.InteropServices.Architecture.X86:
                    return "x86";
                case System.Runtime.InteropServices.Architecture.Arm64:
                    return "arm64";
                default:
                    return "x64";
            }
        }
    }

    internal sealed class PdfDocumentException : Exception
    {
        /// <summary>
        /// The code is stored separately and also prefixed to the message, so PDFSOURCE-002 yields
        /// "[PDFSOURCE-002] The PDF file is protected with a password."
        /// </summary>
        public PdfDocumentException(PdfFailureReason reason, string errorCode, string message, Exception innerException = null)
            : base("[" + errorCode + "] " + message, innerException)
        {
            Reason = reason;
            ErrorCode = errorCode;
        }

        public PdfFailureReason Reason { get; }
        public string ErrorCode { get; }
    }
}
