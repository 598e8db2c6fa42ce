/*
 * Stages of desktop Google sign-in: waiting for the browser, or exchanging.
 */
namespace ralroto.Services.Chat
{
    internal enum DesktopGoogleAuthStage
    {
        WaitingForBrowser,
        Exchanging
    }
}
