using Galvabex.App.Auth;
using Galvabex.App.Localisation;
using Galvabex.Telegram;
using Galvabex.Tests.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.App.Auth;

[Collection("TelegramStandIn")]
public sealed class AuthMessagesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so English is chosen before every test, and the
    /// literal sentences asserted below rely on it.
    /// </summary>
    public AuthMessagesTests() => Strings.Use(Language.English);

    [Fact]
    public async Task A_wrong_code_and_a_wrong_password_are_told_in_words_and_the_password_recovered_by_email()
    {
        // The account behind this world has a password, a hint and a recovery address, so the
        // right code leads to WaitPassword rather than straight to Ready.
        await using var world = new TelegramStandIn("password=hunter2\nhint=the dog\nrecovery=ann@example.com");
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        await auth.SendPhoneNumberAsync(Phone);
        await WaitForAsync<AuthState.WaitCode>(auth);

        // A wrong code throws but leaves the state at WaitCode, so the right code can still be
        // tried in the same session.
        var code = await Assert.ThrowsAsync<TdlibException>(() => auth.CheckCodeAsync("13579"));
        Assert.Equal((400, "PHONE_CODE_INVALID"), (code.Code, code.ErrorMessage));
        Assert.Equal("That code is not right. Check it and type it again.", AuthMessages.Explain(code));
        Assert.IsType<AuthState.WaitCode>(auth.State);

        await auth.CheckCodeAsync(Code);
        var asked = await WaitForAsync<AuthState.WaitPassword>(auth);
        Assert.Equal("the dog", asked.PasswordHint);
        var password = await Assert.ThrowsAsync<TdlibException>(() => auth.CheckPasswordAsync("hunter3"));
        Assert.Equal((400, "PASSWORD_HASH_INVALID"), (password.Code, password.ErrorMessage));
        Assert.Equal("That password is not right.", AuthMessages.Explain(password));

        // Forgotten: a code goes to the recovery address, and it stands in for the password.
        Assert.True(asked.HasRecoveryEmailAddress);
        // The prompt shows the masked pattern carried by the state, not the full address the world
        // was given.
        Assert.Equal("Please enter the code from the email\na***@example.com", AuthMessages.RecoveryPrompt(asked.RecoveryEmailAddressPattern));
        await auth.RequestPasswordRecoveryAsync();
        await auth.RecoverPasswordAsync(Code);
        await WaitForAsync<AuthState.Ready>(auth);
    }

    [Fact]
    public async Task Each_resend_names_the_next_way_until_none_is_left()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        await auth.SendPhoneNumberAsync(Phone);

        var first = await WaitForAsync<AuthState.WaitCode>(auth);
        Assert.Equal(Strings.Of(Text.DeliveryTelegramApp), AuthMessages.Delivery(first.Delivery, first.Shape, first.BeginsWith));
        Assert.Equal("Send code via SMS", AuthMessages.Resend(first.NextDelivery));

        await auth.ResendCodeAsync();
        // Each resend moves the delivery from the Telegram app to SMS and then to a call; the test
        // polls because the new state can arrive after the call returns.
        await EventuallyAsync(() => auth.State is AuthState.WaitCode { Delivery: CodeDelivery.Sms });
        Assert.Equal("Call me", AuthMessages.Resend(((AuthState.WaitCode)auth.State).NextDelivery));

        await auth.ResendCodeAsync();
        await EventuallyAsync(() => auth.State is AuthState.WaitCode { Delivery: CodeDelivery.Call });
        Assert.Null(AuthMessages.Resend(((AuthState.WaitCode)auth.State).NextDelivery));

        // One try too many: Telegram's own words, inside a sentence.
        var refused = await Assert.ThrowsAsync<TdlibException>(() => auth.ResendCodeAsync());
        Assert.Equal("Telegram refused the request: " + refused.ErrorMessage, AuthMessages.Explain(refused));
    }
}
