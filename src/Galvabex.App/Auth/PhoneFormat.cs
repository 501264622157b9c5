namespace Galvabex.App.Auth;

// A phone number as the two separate halves the screen shows: the country's
// calling code and the rest of the digits.
public readonly record struct PhoneParts(string CallingCode, string Number)
{
    public bool IsEmpty => CallingCode.Length == 0 && Number.Length == 0;
}

// The arithmetic behind the phone fields, kept apart from WinUI and from TDLib
// so a number can be tested on its own.
public static class PhoneFormat
{
    // The most digits a calling code can have.
    public const int MaxCallingCodeDigits = 4;

    // The fewest digits, code and number together, that can make a number.
    public const int LeastPlausibleDigits = 5;

    // Digits per group in the displayed form.
    private const int GroupSize = 3;

    // The digits a field is showing, in order. National numbers put their own
    // separators in (0161 234 5678, (020) 7123 123); a phone number keeps none.
    public static string DigitsOf(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        var digits = new System.Text.StringBuilder(text.Length);
        foreach (var character in text)
        {
            if (character is >= '0' and <= '9')
            {
                digits.Append(character);
            }
        }

        return digits.ToString();
    }

    // The digits of a calling code field, capped where a code stops being one.
    public static string Code(string? typed)
    {
        var digits = DigitsOf(typed);
        return digits.Length > MaxCallingCodeDigits
            ? digits[..MaxCallingCodeDigits]
            : digits;
    }

    // Cuts a typed number into the longest of the given calling codes it opens
    // with and the digits after it. A code must leave at least one digit behind;
    // when none matches, every digit is the number.
    public static PhoneParts Split(string? typed, IReadOnlyList<string> callingCodes)
    {
        var digits = DigitsOf(typed);
        // A null code list makes every digit the number, just like no match.
        if (digits.Length == 0 || callingCodes is null)
        {
            return new PhoneParts(string.Empty, digits);
        }

        var code = string.Empty;
        foreach (var calling in callingCodes)
        {
            var one = DigitsOf(calling);
            // The longest code wins, and only while at least one digit is left after it. With
            // codes "4" and "44", the digits 4420 split as 44 | 20. With digits "44", they split
            // as 4 | 4.
            if (one.Length != 0 && one.Length > code.Length && one.Length < digits.Length
                && digits.StartsWith(one, StringComparison.Ordinal))
            {
                code = one;
            }
        }

        return code.Length != 0
            ? new PhoneParts(code, digits[code.Length..])
            : new PhoneParts(string.Empty, digits);
    }

    // The number as sent: a plus and the digits of both fields, or empty when
    // neither holds any.
    public static string Wire(string? callingCode, string? number)
    {
        var digits = DigitsOf(callingCode) + DigitsOf(number);
        // The plus is added only when there are digits, so two empty fields give empty, not "+".
        return digits.Length == 0 ? string.Empty : "+" + digits;
    }

    // Whether the two fields together hold enough digits to be a number at all.
    public static bool IsPlausible(string? callingCode, string? number) =>
        DigitsOf(callingCode).Length + DigitsOf(number).Length >= LeastPlausibleDigits;

    // A plus followed by the digits in groups of three, so 420776255643 reads as
    // +420 776 255 643; a lone last digit stays on the group before it.
    public static string Display(string? phoneNumber)
    {
        var digits = DigitsOf(phoneNumber);
        if (digits.Length == 0)
        {
            return string.Empty;
        }

        // Sized for the plus, the digits and at most one space per group.
        var builder = new System.Text.StringBuilder(digits.Length + (digits.Length / GroupSize) + 1);
        builder.Append('+');
        for (var i = 0; i < digits.Length; i++)
        {
            // A space goes before every third digit, except when a single digit is all that would
            // follow. So 1234567 reads as +123 4567, not +123 456 7.
            if (i > 0 && i % GroupSize == 0 && digits.Length - i > 1)
            {
                builder.Append(' ');
            }

            builder.Append(digits[i]);
        }

        return builder.ToString();
    }
}
