/*
 * Runs one sign-in lifecycle over three starts of TelegramAuth on the same TelegramStandIn world.
 * First it signs in by phone and code, then a restart reuses the session, then a logout returns to
 * the phone step. A final start shows that the session did not survive the logout.
 */
using Galvabex.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.Telegram;

[Collection("TelegramStandIn")]
public sealed class SignInTests
{
    [Fact]
    public async Task SignsInByPhoneAndCodeStaysSignedInAfterARestartAndLogsOutBackToThePhoneNumberStep()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.SendPhoneNumberAsync(Phone);
        var code = await WaitForAsync<AuthState.WaitCode>(auth);
        // The code arrives in the app first, with SMS next, and its length matches Code.
        Assert.Equal((CodeDelivery.TelegramApp, CodeDelivery.Sms, Code.Length), (code.Delivery, code.NextDelivery, code.CodeLength));
        await auth.CheckCodeAsync(Code);
        await WaitForAsync<AuthState.Ready>(auth);
        // The first client is disposed so the restart opens the same session directories afresh.
        await auth.DisposeAsync();

        var again = await world.StartAsync();
        // The session kept from the first sign-in takes the restart straight to Ready.
        await WaitForAsync<AuthState.Ready>(again);
        await again.LogOutAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(again);
        await again.DisposeAsync();

        // The session is gone from the database folder: a restart asks again.
        await WaitForAsync<AuthState.WaitPhoneNumber>(await world.StartAsync());
    }
}
