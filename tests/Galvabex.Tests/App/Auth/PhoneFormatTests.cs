/*
 * Checks phone number handling for sign-in: splitting a pasted number into calling code and local
 * part against a list of known codes, building the plus-and-digits form that is sent, grouping it
 * for display, and the minimum digit count.
 */
using Galvabex.App.Auth;

namespace Galvabex.Tests.App.Auth;

public class PhoneFormatTests
{
    // United States and Canada, the Bahamas (inside +1), United Kingdom, Russia, Ukraine, Czechia.
    private static readonly string[] Codes = ["1", "1242", "44", "7", "380", "420"];

    [Fact]
    public void A_pasted_number_splits_at_the_longest_calling_code_it_opens_with()
    {
        Assert.Equal(new PhoneParts("44", "7700900123"), PhoneFormat.Split("+44 7700 900123", Codes));
        Assert.Equal(new PhoneParts("380", "501234567"), PhoneFormat.Split("+380 (50) 123-45-67", Codes));
        Assert.Equal(new PhoneParts("1", "2025550143"), PhoneFormat.Split("+1 202-555-0143", Codes));
        // Both 1 and 1242 open this number, and the longer code wins.
        Assert.Equal(new PhoneParts("1242", "3591234"), PhoneFormat.Split("+1 242 359 1234", Codes));
        Assert.Equal(new PhoneParts("7", "9161234567"), PhoneFormat.Split("+7 916 123-45-67", Codes));
        // No known code: every digit is the number; a code must leave a digit behind.
        Assert.Equal(new PhoneParts("", "999123"), PhoneFormat.Split("+999123", Codes));
        // Taking 44 as the code would leave no digits, so the whole is the number.
        Assert.Equal(new PhoneParts("", "44"), PhoneFormat.Split("+44", Codes));
    }

    [Fact]
    public void The_number_is_sent_as_plus_and_digits_and_shown_in_groups_of_three()
    {
        Assert.Equal("+447700900123", PhoneFormat.Wire("+44", "7700 900123"));
        Assert.Equal(string.Empty, PhoneFormat.Wire("+", " "));
        // Non-digits go, and here the code keeps only its first four digits.
        Assert.Equal("3805", PhoneFormat.Code("+38050"));

        Assert.Equal("+420 776 255 643", PhoneFormat.Display("420776255643"));
        // Seven digits give one group of three and then the last four together.
        Assert.Equal("+123 4567", PhoneFormat.Display("+1234567"));
        Assert.Equal(string.Empty, PhoneFormat.Display(null));
    }

    [Fact]
    public void Fewer_than_five_digits_in_both_fields_is_no_number()
    {
        Assert.False(PhoneFormat.IsPlausible("+1", "234"));
        Assert.True(PhoneFormat.IsPlausible("+1", "2345"));
    }
}
