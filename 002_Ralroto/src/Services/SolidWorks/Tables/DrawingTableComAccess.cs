/*
 * Wraps SOLIDWORKS COM calls so that a COMException becomes a returned value instead of a thrown
 * exception; other exception types still propagate. Read returns the caller's fallback and
 * ReadText never returns null. Change and ChangeChecked return "" on success or an error message
 * otherwise, so callers test for an empty string.
 */
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Tables
{
    internal static class DrawingTableComAccess
    {
        public static T Read<T>(Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (COMException)
            {
                return fallback;
            }
        }

        public static string ReadText(Func<string> read)
        {
            // Both a COMException and a null result come back as "".
            return Read(read, "") ?? "";
        }

        public static string Change(Action change)
        {
            try
            {
                change();
                return "";
            }
            catch (COMException ex)
            {
                return ex.Message;
            }
        }

        public static string ChangeChecked(Func<bool> change, string failureMessage)
        {
            try
            {
                // A false result becomes failureMessage, and a true result becomes "".
                return change() ? "" : failureMessage;
            }
            catch (COMException ex)
            {
                return ex.Message;
            }
        }
    }
}
