/*
 * Holds one evaluated formula value as a tagged value: Kind says which of Number, Text or Boolean
 * applies. Each factory sets only that field and leaves the others at 0, empty text or false.
 */
namespace ralroto.Models.Tables;

/// <summary>A number, text or boolean value of a cell formula while it is evaluated.</summary>
internal readonly struct ExpressionValue
{
    private ExpressionValue(ExpressionValueKind kind, double number, string text, bool boolean)
    {
        Kind = kind;
        Number = number;
        // default(ExpressionValue) skips this constructor, so its Text is null rather than empty.
        Text = text ?? "";
        Boolean = boolean;
    }

    public ExpressionValueKind Kind { get; }
    public double Number { get; }
    public string Text { get; }
    public bool Boolean { get; }

    public static ExpressionValue FromNumber(double number)
    {
        return new ExpressionValue(ExpressionValueKind.Number, number, "", false);
    }

    public static ExpressionValue FromText(string text)
    {
        return new ExpressionValue(ExpressionValueKind.Text, 0d, text, false);
    }

    public static ExpressionValue FromBoolean(bool value)
    {
        return new ExpressionValue(ExpressionValueKind.Boolean, 0d, "", value);
    }
}
