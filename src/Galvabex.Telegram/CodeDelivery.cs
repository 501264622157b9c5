namespace Galvabex.Telegram;

/// <summary>TDLib's reporting of where the code was sent.</summary>
public enum CodeDelivery
{
    /// <summary>TDLib reported another kind.</summary>
    Other,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeTelegramMessage.</summary>
    TelegramApp,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeSms.</summary>
    Sms,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeFirebaseAndroid or TdApi.AuthenticationCodeTypeFirebaseIos.</summary>
    Firebase,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeCall.</summary>
    Call,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeMissedCall.</summary>
    MissedCall,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeFragment.</summary>
    Fragment,
    /// <summary>Kind of TdApi.AuthenticationCodeTypeEmailAddress.</summary>
    Email,
}
