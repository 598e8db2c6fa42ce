/*
 * Reports whether a process runs with an elevated token by calling the Win32 functions
 * OpenProcess, OpenProcessToken and GetTokenInformation in turn. Each step opens a handle the next
 * step uses, and each handle is closed in a finally block in reverse order. Any failure along the
 * way returns false with isElevated set to false, so callers must check the return value to tell
 * "unknown" apart from "not elevated".
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ralroto.Services.SolidWorks
{
    internal static class SolidWorksProcessPrivilegeService
    {
        /// <summary>
        /// These are Win32 access rights and the TOKEN_INFORMATION_CLASS value for TokenElevation.
        /// Query-limited process access is accepted by OpenProcessToken when it is asked for
        /// TOKEN_QUERY.
        /// </summary>
        private const uint ProcessQueryLimitedInformation = 0x1000U;
        private const uint TokenQuery = 0x0008U;
        private const int TokenElevationInformationClass = 20;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(
            IntPtr tokenHandle,
            int tokenInformationClass,
            out TokenElevation tokenInformation,
            int tokenInformationLength,
            out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(
            uint desiredAccess,
            bool inheritHandle,
            int processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(
            IntPtr processHandle,
            uint desiredAccess,
            out IntPtr tokenHandle);

        public static bool TryGetIsElevated(Process process, out bool isElevated)
        {
            isElevated = false;
            if (process == null)
            {
                return false;
            }

            IntPtr processHandle = OpenProcess(
                ProcessQueryLimitedInformation,
                false,
                process.Id);
            // A zero handle means the process could not be opened, for example because it has
            // exited or access was denied.
            if (processHandle == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                return TryReadElevation(processHandle, out isElevated);
            }
            finally
            {
                CloseHandle(processHandle);
            }
        }

        private static bool TryReadElevation(IntPtr processHandle, out bool isElevated)
        {
            isElevated = false;
            IntPtr tokenHandle;
            if (!OpenProcessToken(processHandle, TokenQuery, out tokenHandle))
            {
                return false;
            }
            try
            {
                return TryReadElevationToken(tokenHandle, out isElevated);
            }
            finally
            {
                CloseHandle(tokenHandle);
            }
        }

        private static bool TryReadElevationToken(IntPtr tokenHandle, out bool isElevated)
        {
            TokenElevation tokenElevation;
            int returnLength;
            bool succeeded = GetTokenInformation(
                tokenHandle,
                TokenElevationInformationClass,
                out tokenElevation,
                Marshal.SizeOf(typeof(TokenElevation)),
                out returnLength);
            // isElevated is true only when the call succeeded and the token reports a nonzero
            // flag.
            isElevated = succeeded && tokenElevation.TokenIsElevated != 0;
            return succeeded;
        }

        /// <summary>
        /// Mirrors the Win32 TOKEN_ELEVATION struct, which is a single 32-bit flag, so
        /// Marshal.SizeOf passes 4 bytes as the buffer length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TokenElevation
        {
            public int TokenIsElevated;
        }
    }
}
