using Galvabex.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.Telegram;

[Collection("TelegramStandIn")]
public sealed class SignInTests
{
    [Fact]
    public async Task SignsInByPhoneAndCodeAndStaysSignedInAfterARestart()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.SendPhoneNumberAsync(Phone);
        var code = await WaitForAsync<AuthState.WaitCode>(auth);
        Assert.Equal((CodeDelivery.TelegramApp, CodeDelivery.Sms, Code.Length), (code.Delivery, code.NextDelivery, code.CodeLength));
        await auth.CheckCodeAsync(Code);
        await WaitForAsync<AuthState.Ready>(auth);
        await auth.DisposeAsync();

        var again = await world.StartAsync();
        await WaitForAsync<AuthState.Ready>(again);
    }

    [Fact]
    public async Task SignsInWithThePasswordAfterTheCodeRefusingAWrongOne()
    {
        await using var world = new TelegramStandIn("password=hunter2\nhint=the dog");
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        await auth.SendPhoneNumberAsync(Phone);
        await WaitForAsync<AuthState.WaitCode>(auth);
        await auth.CheckCodeAsync(Code);

        var asked = await WaitForAsync<AuthState.WaitPassword>(auth);
        Assert.Equal("the dog", asked.PasswordHint);
        var wrong = await Assert.ThrowsAsync<TdlibException>(() => auth.CheckPasswordAsync("hunter3"));
        Assert.Equal((400, "PASSWORD_HASH_INVALID"), (wrong.Code, wrong.ErrorMessage));
        await auth.CheckPasswordAsync("hunter2");
        await WaitForAsync<AuthState.Ready>(auth);
    }

    [Fact]
    public async Task SignsInByQrCodeOnceAnotherDeviceConfirms()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.RequestQrCodeAsync();
        var qr = await WaitForAsync<AuthState.WaitOtherDeviceConfirmation>(auth);
        Assert.StartsWith("tg://login?token=", qr.Link);
        await WaitForAsync<AuthState.Ready>(auth);
    }

    [Fact]
    public async Task RefusesAWrongCodeAndTakesTheRightOne()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        await auth.SendPhoneNumberAsync(Phone);
        await WaitForAsync<AuthState.WaitCode>(auth);

        var wrong = await Assert.ThrowsAsync<TdlibException>(() => auth.CheckCodeAsync("13579"));
        Assert.Equal((400, "PHONE_CODE_INVALID"), (wrong.Code, wrong.ErrorMessage));
        Assert.IsType<AuthState.WaitCode>(auth.State);
        await auth.CheckCodeAsync(Code);
        await WaitForAsync<AuthState.Ready>(auth);
    }

    [Fact]
    public async Task LogsOutBackToThePhoneNumberStep()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.SignInAsync();

        await auth.LogOutAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        await auth.DisposeAsync();

        // The session is gone from the database folder: a restart asks again.
        await WaitForAsync<AuthState.WaitPhoneNumber>(await world.StartAsync());
    }
}
