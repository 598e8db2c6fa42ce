/*
 * Builds JavaScriptSerializer instances with MaxJsonLength raised to the larger of two fixed byte
 * limits plus one reserved megabyte.
 */
using System;
using System.Web.Script.Serialization;

namespace ralroto.Services.Chat
{
    internal static class ChatJsonSerializer
    {
        private const int ReservedJsonLength = 1024 * 1024;

        public static JavaScriptSerializer Create()
        {
            return new JavaScriptSerializer { MaxJsonLength = GetMaxJsonLength() };
        }

        private static int GetMaxJsonLength()
        {
            int rawImageBytes = 40 * 1024 * 1024;
            int base64TextBytes = 279620280;
            // The second value is larger, so the limit is 279620280 + 1048576 = 280668856.
            return Math.Max(rawImageBytes, base64TextBytes) + ReservedJsonLength;
        }
    }
}
