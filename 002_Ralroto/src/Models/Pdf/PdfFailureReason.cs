/*
 * Reasons a PDF operation can fail, ranging from engine and file access problems to writing,
 * images and fonts.
 */
namespace ralroto.Models.Pdf
{
    public enum PdfFailureReason
    {
        EngineUnavailable,
        FileUnreadable,
        InvalidFormat,
        PasswordProtected,
        UnsupportedSecurity,
        PageUnavailable,
        WriteFailed,
        ImageUnreadable,
        FontUnavailable
    }
}
