namespace Galvabex.App.Auth;

internal sealed partial class CodeBoxes
{
    /// <summary>
    /// What may go in the boxes: the digits, in order. Boxes are only for a code of digits, so a
    /// paste such as "12-345" or "Code: 12345" keeps just the code.
    /// </summary>
    internal static string Strip(string text) => PhoneFormat.DigitsOf(text);
}
