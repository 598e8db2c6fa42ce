/*
 * Adds TLS 1.2 to the process-wide allowed protocols and keeps the ones already enabled.
 */
using System.Net;

namespace ralroto.Services.Chat
{
    internal static class ChatTransportSecurity
    {
        public static void SetTls12()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
