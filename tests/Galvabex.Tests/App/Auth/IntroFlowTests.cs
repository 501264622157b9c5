using Galvabex.App.Auth;
using Galvabex.Telegram;
using Galvabex.Tests.Telegram;
using static Galvabex.Tests.Telegram.TelegramStandIn;

namespace Galvabex.Tests.App.Auth;

/// <summary>
/// Shares the TelegramStandIn collection, so xUnit does not run these tests in parallel with other
/// classes in that collection.
/// </summary>
[Collection("TelegramStandIn")]
public sealed class IntroFlowTests
{
    // The step a state is shown on, which must also take that state's Submit.
    private static IntroStepKind Shown(AuthState state, IntroRoute route)
    {
        var step = IntroFlow.StepFor(state, route);
        // The message names both the step and the state, so a failing pair is shown.
        Assert.True(IntroFlow.Accepts(step, state), $"{step} refuses {state}");
        return step;
    }

    [Fact]
    public async Task The_phone_route_walks_number_code_and_password()
    {
        await using var world = new TelegramStandIn("password=hunter2");
        var auth = await world.StartAsync();

        var asking = await WaitForAsync<AuthState.WaitPhoneNumber>(auth);
        // One waiting-for-number state shows a different step on each route, so the route, not
        // only the state, picks the screen.
        Assert.Equal(IntroStepKind.Start, Shown(asking, IntroRoute.Start));
        Assert.Equal(IntroStepKind.Phone, Shown(asking, IntroRoute.Phone));

        await auth.SendPhoneNumberAsync(PhoneFormat.Wire("+44", "7700 900123"));
        Assert.Equal(IntroStepKind.Code, Shown(await WaitForAsync<AuthState.WaitCode>(auth), IntroRoute.Phone));

        await auth.CheckCodeAsync(Code);
        Assert.Equal(IntroStepKind.Password, Shown(await WaitForAsync<AuthState.WaitPassword>(auth), IntroRoute.Phone));

        await auth.CheckPasswordAsync("hunter2");
        // Ready is checked with StepFor directly, as sign-in has no step left to show.
        Assert.Equal(IntroStepKind.None, IntroFlow.StepFor(await WaitForAsync<AuthState.Ready>(auth), IntroRoute.Phone));
    }

    [Fact]
    public async Task A_number_with_no_account_is_asked_for_a_name()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.SendPhoneNumberAsync("+447700900999");
        await WaitForAsync<AuthState.WaitCode>(auth);
        await auth.CheckCodeAsync(Code);

        Assert.Equal(IntroStepKind.Register, Shown(await WaitForAsync<AuthState.WaitRegistration>(auth), IntroRoute.Phone));
    }

    [Fact]
    public async Task The_login_email_takes_the_address_and_its_code_on_one_step()
    {
        await using var world = new TelegramStandIn("email=yes");
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.SendPhoneNumberAsync(Phone);
        Assert.Equal(IntroStepKind.Email, Shown(await WaitForAsync<AuthState.WaitEmailAddress>(auth), IntroRoute.Phone));

        await auth.SetEmailAddressAsync("ann@example.com");
        // The address and the code that follows it both land on the Email step.
        Assert.Equal(IntroStepKind.Email, Shown(await WaitForAsync<AuthState.WaitEmailCode>(auth), IntroRoute.Phone));
    }

    [Fact]
    public async Task The_qr_route_shows_the_code_and_the_phone_route_leaves_it_for_the_number()
    {
        await using var world = new TelegramStandIn();
        var auth = await world.StartAsync();
        await WaitForAsync<AuthState.WaitPhoneNumber>(auth);

        await auth.RequestQrCodeAsync();
        var qr = await WaitForAsync<AuthState.WaitOtherDeviceConfirmation>(auth);
        Assert.Equal(IntroStepKind.Qr, Shown(qr, IntroRoute.Qr));
        // Under the phone route the same QR wait state stays on the Phone step.
        Assert.Equal(IntroStepKind.Phone, Shown(qr, IntroRoute.Phone));
    }

    [Fact]
    public void Only_a_sent_request_on_an_open_step_restarts_the_countdown()
    {
        Assert.True(IntroFlow.RestartsCountdown(IntroOutcome.Sent, closed: false));
        Assert.False(IntroFlow.RestartsCountdown(IntroOutcome.Refused, closed: false));
        // A step already closed does not restart it, even after a sent request.
        Assert.False(IntroFlow.RestartsCountdown(IntroOutcome.Sent, closed: true));
    }
}
