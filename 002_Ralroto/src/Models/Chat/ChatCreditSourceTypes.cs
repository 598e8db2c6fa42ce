/*
 * String identifiers for the two sources that chat credits can come from.
 */
namespace ralroto.Models.Chat;

internal static class ChatCreditSourceTypes
{
    public const string Personal = "personal";
    public const string BusinessAccount = "business_account";
}
