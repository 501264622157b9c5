/*
 * Holds the English wording for each Text key the app shows, as one read-only table built the
 * first time the class is used. A few entries are plain labels, and many carry .NET
 * composite-format places such as {0}, {1} and {2} for values added at display time. Sentences
 * that depend on a count come in One, Few and Many triplets, which Plural.Pick chooses between.
 * For English, Plural.Of only ever returns One or Many, so Pick never chooses a Few entry here.
 * That is why each English Few entry simply repeats its Many wording: a count of 3 lands on Many,
 * for example "3 files selected". The table sits beside Languages and Plural, which handle
 * choosing the language and the count form.
 */
using System.Collections.Frozen;

namespace Galvabex.App.Localisation;

/// <summary>
/// The English expression of every <see cref="Text"/> the part shows.
/// </summary>
internal static class EnglishText
{
    /// <summary>
    /// The dictionary is filled with indexer assignments, so a key written twice keeps its last
    /// string and raises no error. It is then turned into a FrozenDictionary, which cannot change
    /// after it is built and is tuned for fast reads. A Text value with no entry here is simply
    /// absent: reading it through the indexer throws KeyNotFoundException, while TryGetValue
    /// returns false. The triple-quoted raw string for LibraryWillNotOpen drops the indentation
    /// that its closing quotes line up with. It keeps its blank lines as line breaks, so {0} and
    /// {1} each appear as a separate paragraph.
    /// </summary>
    public static FrozenDictionary<Text, string> Table { get; } = new Dictionary<Text, string>
    {
        [Text.NoLibraryYet] = "No library yet",
        [Text.LibraryWillNotOpen] = """
            Galvabex cannot open its library.

            {0}

            {1}

            Close any other copy of Galvabex and start it again. Nothing has been lost: your photographs are in the channel and anything already mirrored is still in your folder.
            """,
        [Text.LibraryOpenFailureUnknown] = "The file could not be opened.",
        [Text.LibraryCouldNotBeMoved] =
            "Your library could not be moved into {0}. {1}",
        [Text.LibraryCheckpointFailed] =
            "{0} could not be opened, so it has not been moved and nothing else has either. "
            + "Your library is still where it was.",

        [Text.MainMenu] = "Main menu",
        [Text.PaneGallery] = "Gallery",
        [Text.PaneMirrorFolder] = "Sync",
        [Text.PaneSettings] = "Settings",
        [Text.PaneAccount] = "My account",
        [Text.AccountInCloud] = "In the cloud",
        [Text.AccountOnComputer] = "On this computer",
        [Text.AccountTotal] = "Total",
        [Text.AccountPhotos] = "Photos",
        [Text.AccountVideos] = "Videos",
        [Text.AccountDisk] = "Drive {0}",
        [Text.AccountInFolder] = "Copies in your folder",
        [Text.AccountNoFolder] = "No folder for copies has been chosen yet.",

        [Text.AccountTelegramSection] = "Telegram",
        [Text.AccountPremium] = "Telegram Premium",
        [Text.AccountPremiumOn] = "Active",
        [Text.AccountPremiumOff] = "Not active",
        [Text.AccountPremiumFast] = "Files download at full speed.",
        [Text.AccountPremiumSlow] = "With Telegram Premium, files download faster.",

        [Text.PaneDownloads] = "Downloads",
        [Text.DownloadsNothingYet] = "Nothing downloaded yet.",
        [Text.DownloadsProgress] = "Downloaded {0} of {1}",
        [Text.DownloadsAllDone] = "Download complete",
        [Text.DownloadsSomeLeft] =
            "{0} not downloaded. Galvabex will try again at the next sync.",
        [Text.TransferFetching] = "Downloading",
        [Text.TransferDone] = "In the folder",
        [Text.TransferSkipped] = "Not available",
        [Text.TransferFailed] = "Not downloaded",
        [Text.TransferStopped] = "Interrupted",
        [Text.TransferBytesOf] = "{0} of {1}",
        [Text.DownloadsPausedAt] = "Paused at {0} of {1}",
        [Text.DownloadsStoppedAt] = "Stopped at {0} of {1}",
        [Text.DownloadsPause] = "Pause downloading",
        [Text.DownloadsResume] = "Resume downloading",
        [Text.DownloadsStop] = "Stop downloading",
        [Text.SizeBytes] = "{0} B",
        [Text.SizeKilobytes] = "{0} KB",
        [Text.SizeMegabytes] = "{0} MB",
        [Text.SizeGigabytes] = "{0} GB",
        [Text.TilesSmall] = "Small tiles",
        [Text.TilesMedium] = "Medium tiles",
        [Text.TilesLarge] = "Large tiles",
        [Text.SelectionCountOne] = "{0} file selected",
        [Text.SelectionCountFew] = "{0} files selected",
        [Text.SelectionCountMany] = "{0} files selected",
        [Text.SelectionClear] = "Clear selection",
        [Text.SelectionClearWithKey] = "Clear selection (Esc)",
        [Text.SelectionDeselect] = "Deselect",
        [Text.SelectionSelectDay] = "Select this day",
        [Text.SelectionClearDay] = "Clear this day",
        [Text.MenuOpen] = "Open",
        [Text.MenuCopyToFolder] = "Copy to folder",
        [Text.MenuDelete] = "Delete…",
        [Text.MenuSaveACopy] = "Save as…",
        [Text.MenuShowInExplorer] = "Show in Explorer",
        [Text.MenuSelect] = "Select",
        [Text.CopyingToFolderOne] = "Copying {0} file to your folder",
        [Text.CopyingToFolderFew] = "Copying {0} files to your folder",
        [Text.CopyingToFolderMany] = "Copying {0} files to your folder",
        [Text.SavingCopies] = "Saving {0} of {1}",
        [Text.SavedCopiesOne] = "{0} file saved",
        [Text.SavedCopiesFew] = "{0} files saved",
        [Text.SavedCopiesMany] = "{0} files saved",
        [Text.SaveCopyPartly] = "{0} of {1} saved. The rest could not be saved.",
        [Text.SaveCopyNoneSaved] = "Nothing could be saved to that folder.",
        [Text.MirrorFileMissing] = "That file is no longer in your folder.",
        [Text.DeleteWhereTitleOne] = "Delete {0} file from where?",
        [Text.DeleteWhereTitleFew] = "Delete {0} files from where?",
        [Text.DeleteWhereTitleMany] = "Delete {0} files from where?",
        [Text.DeleteScopeDevice] = "From this computer",
        [Text.DeleteScopeDeviceDetail] = "The files go to the Recycle Bin. Everything stays in the channel.",
        [Text.DeleteScopeCloud] = "From the channel",
        [Text.DeleteScopeCloudDetail] = "The copies in the folder on this computer are kept.",
        [Text.DeleteScopeEverywhere] = "Everywhere",
        [Text.DeleteScopeEverywhereDetail] = "Gone from the channel for good, and the files go to the Recycle Bin.",
        [Text.DeleteLastCopyOne] = "{0} of them has no other copy and would be gone for good.",
        [Text.DeleteLastCopyFew] = "{0} of them have no other copy and would be gone for good.",
        [Text.DeleteLastCopyMany] = "{0} of them have no other copy and would be gone for good.",
        [Text.DeleteOnlyCopy] = "There is no other copy: it would be gone for good.",
        [Text.DeletingFromChannel] = "Deleting {0} of {1} from the channel",
        [Text.RemovingFromFolder] = "Removing {0} of {1} from your folder",
        [Text.DeletedFromChannelOne] = "{0} file deleted from the channel",
        [Text.DeletedFromChannelFew] = "{0} files deleted from the channel",
        [Text.DeletedFromChannelMany] = "{0} files deleted from the channel",
        [Text.DeleteFromChannelPartly] =
            "{0} of {1} deleted. Telegram would not delete the rest, so they are still in the channel.",
        [Text.DeleteFromChannelNotAllowed] = "This account cannot delete messages in that channel.",
        [Text.RemovedFromFolderOne] = "{0} file removed from your folder",
        [Text.RemovedFromFolderFew] = "{0} files removed from your folder",
        [Text.RemovedFromFolderMany] = "{0} files removed from your folder",
        [Text.RemoveFromFolderPartly] =
            "{0} of {1} removed. The rest could not be moved to the Recycle Bin.",
        [Text.RemoveFromFolderNone] = "Nothing could be moved to the Recycle Bin.",
        [Text.WhichChannelTitle] = "Which channel holds your photographs?",
        [Text.UseThisOne] = "Use this one",
        [Text.NotNow] = "Not now",
        [Text.ChannelCandidate] = "{0} ({1} of {2} messages are from Galvabex)",
        [Text.ChannelCandidateOwned] = "{0} ({1} of {2} messages are from Galvabex; you created this channel)",

        [Text.LogOutTitle] = "Sign out of Galvabex?",
        [Text.LogOutBody] =
            "Your photographs stay in the channel, and anything already copied stays in your folder. "
            + "You will need to sign in again to see them here.",
        [Text.LogOut] = "Sign out",
        [Text.Cancel] = "Cancel",
        [Text.StillSignedInTitle] = "Still signed in",
        [Text.Close] = "Close",

        [Text.ThemeLabel] = "Theme",
        [Text.LanguageLabel] = "Language",
        [Text.ThemeNight] = "Night",
        [Text.ThemeDay] = "Day",
        [Text.ThemeMatchWindows] = "Match Windows",
        [Text.ChooserSelected] = "Selected",
        [Text.LanguageEnglish] = "English",
        [Text.LanguageRussian] = "Русский",
        [Text.LanguageUkrainian] = "Українська",

        [Text.ChooseAChannel] = "Choose a channel",
        [Text.NoStorageChannelChosen] = "No storage channel chosen",
        [Text.ReadingChannelNumbered] = "Storage channel: {0}",
        [Text.SettingsVersionLine] = "Galvabex {0} · {1}",
        [Text.MenuVersion] = "Version {0}",
        [Text.MenuVersionAndStatus] = "Version {0} · {1}",
        [Text.NightMode] = "Night mode",
        [Text.SignedIn] = "Signed in",
        [Text.SignedInNoName] = "Signed in. Telegram has not said which account yet.",
        [Text.SignedInAs] = "Signed in as {0}",
        [Text.NotSignedIn] = "Not signed in",
        [Text.NoFolderChosenYet] = "No folder chosen yet",
        [Text.ChooseAFolder] = "Choose a folder",
        [Text.CopyTheLibraryIntoIt] = "Copy the library into it",
        [Text.MirrorInsideCloudWarning] =
            "This folder is inside {0}. Every photograph copied here will be uploaded there as well, which is the opposite of keeping your own copy. You can carry on if that is what you want.",
        [Text.ACloudFolder] = "a cloud folder",
        [Text.MirrorInsideCloudStatus] = "This folder is inside {0}",
        [Text.MirrorCounts] = "{0} copied, {1} to go, {2} you removed",
        [Text.MirrorReady] = "Ready",
        [Text.MirrorStopped] = "Stopped",
        [Text.MirrorIndexWillNotOpen] =
            "Galvabex could not open its sync data, so nothing can be copied. Try restarting Galvabex.",
        [Text.MirrorHasNoIndex] =
            "Galvabex's sync data is missing, so nothing can be copied. Try restarting Galvabex.",
        [Text.MirrorScanIncomplete] =
            "The folder could not be read all the way through; nothing was changed",
        [Text.MirrorDeclineBrake] = "{0} files are missing from the folder. You can download them again.",
        [Text.MirrorNotEnoughRoom] = "Not enough room on that drive",
        [Text.MirrorProgress] = "{0} copied, {1} to go",
        [Text.MirrorUpToDate] = "Folder is up to date. Files: {0}.",
        [Text.MirrorFailed] = "Copying stopped on an error: {0}",
        [Text.MirrorRefetchMissing] = "Download the missing files again",
        [Text.AutoSync] = "Automatic sync",
        [Text.AutoSyncDetail] = "Copy files from the channel into the folder automatically",
        [Text.SettingsAboutSection] = "About",
        [Text.WebsiteLabel] = "Website:",
        [Text.LookingForStorageChannel] = "Looking for the storage channel",
        [Text.LookingThroughChats] = "Looking through your chats",
        [Text.ChatsSoFar] = "Looking through your chats: {0} so far",
        [Text.ChatsOfTotal] = "Looking through your chats: {0} of {1}",
        [Text.ChatsSoFarChannelsOne] = "Looking through your chats: {0} so far, {1} channel found",
        [Text.ChatsSoFarChannelsFew] = "Looking through your chats: {0} so far, {1} channels found",
        [Text.ChatsSoFarChannelsMany] = "Looking through your chats: {0} so far, {1} channels found",
        [Text.ChatsOfTotalChannelsOne] = "Looking through your chats: {0} of {1}, {2} channel found",
        [Text.ChatsOfTotalChannelsFew] = "Looking through your chats: {0} of {1}, {2} channels found",
        [Text.ChatsOfTotalChannelsMany] = "Looking through your chats: {0} of {1}, {2} channels found",
        [Text.NoStorageChannelInAccount] =
            "No storage channel in this account. Back something up with Galvabex on your phone first.",
        [Text.ChooseWhichChannel] = "Choose which channel holds your photographs",
        [Text.WaitingForChannelChoice] = "Waiting for a channel to be chosen. Settings can ask again.",
        [Text.ReadingChannel] = "Reading the channel",
        [Text.ReadingChannelMessagesOne] = "Reading the channel: {0} message so far",
        [Text.ReadingChannelMessagesFew] = "Reading the channel: {0} messages so far",
        [Text.ReadingChannelMessagesMany] = "Reading the channel: {0} messages so far",
        [Text.ChannelReadInterrupted] =
            "The channel was not read all the way through. Galvabex will try again.",
        [Text.ChannelCatchingUp] =
            "Telegram is still catching up; the gallery has not been updated yet",
        [Text.LibraryUpToDate] = "Up to date",
        [Text.ChannelDeletionBrake] =
            "{0} files seem to be gone from the channel. To be safe, the gallery was not changed.",
        [Text.ChannelReadCounts] = "{0} new, {1} already in the gallery",
        [Text.Connecting] = "Connecting",
        [Text.TelegramNotRunning] = "Not connected to Telegram yet. Wait a moment and try again.",
        [Text.AccountNotNamed] =
            "Telegram would not say which account this is, so nothing has been read. Check the connection and start Galvabex again.",
        [Text.NotConnectedToTelegram] = "Not connected to Telegram",
        [Text.RunningFromBuildDirectory] = "Running from a build directory, so updates do not apply",
        [Text.UpdateUpToDate] = "Up to date",
        [Text.UpdateAvailable] = "Version {0} is available",
        [Text.UpdateFeedUnreachable] = "Could not check for updates: {0}",
        [Text.UpdateNow] = "Update",
        [Text.UpdateDownloading] = "Downloading the update: {0}%",
        [Text.UpdateFailed] = "Could not update: {0}",
        [Text.UpdatesOff] = "Not checking for updates",
        [Text.VersionUnknown] = "unknown",
        [Text.OpenGalvabex] = "Open Galvabex",
        [Text.QuitGalvabex] = "Quit Galvabex",
        [Text.ViewerPrevious] = "Previous",
        [Text.ViewerPreviousWithKey] = "Previous (Left)",
        [Text.ViewerNext] = "Next",
        [Text.ViewerNextWithKey] = "Next (Right)",
        [Text.ViewerCloseWithKey] = "Close (Esc)",

        [Text.SettingsStartupSection] = "Startup and window",
        [Text.LaunchAtStartup] = "Launch Galvabex when Windows starts",
        [Text.StartMinimised] = "Start in the notification area",
        [Text.CloseToTray] = "Close button keeps Galvabex in the notification area",
        [Text.SettingsVideoSection] = "Videos",
        [Text.VideoAutoplay] = "Play videos as soon as they open",
        [Text.VideoLoop] = "Play videos in a loop",
        [Text.CheckForUpdates] = "Check for updates",

        [Text.SettingsStorageSection] = "Storage",
        [Text.CacheSize] =
            "Telegram cache: {0}. These are the full-size photos and videos downloaded for viewing; the copies in your folder are not affected.",
        [Text.CacheUnknown] = "Telegram cache: not connected yet",
        [Text.ClearCache] = "Clear cache",

        [Text.MenuCopyImage] = "Copy",
        [Text.SavingAs] = "Saving…",
        [Text.CopiedToClipboard] = "Copied to the clipboard",
        [Text.CouldNotCopy] = "Could not copy this one",
        [Text.CopiedToFolderOne] = "{0} file copied to your folder",
        [Text.CopiedToFolderFew] = "{0} files copied to your folder",
        [Text.CopiedToFolderMany] = "{0} files copied to your folder",
        [Text.CopiedToFolderPartly] = "{0} of {1} copied to your folder",
        [Text.SaveAsFailed] = "The file could not be saved",
        [Text.ToastOpenFolder] = "Open folder",
        [Text.ToastShowInFolder] = "Show in folder",
        [Text.ToastDetails] = "Details",
        [Text.SettingsAccountSection] = "Account",
        [Text.DeleteNothingLeft] =
            "Nothing to delete: these files are not in your folder, and they cannot be deleted from the channel right now.",
        [Text.ViewerPhotoOfMany] = "Photo {0} of {1}",
        [Text.ViewerVideoOfMany] = "Video {0} of {1}",
        [Text.ViewerFileOfMany] = "File {0} of {1}",
        [Text.ViewerTakenAt] = "{0} at {1}",
        [Text.ViewerMore] = "More",
        [Text.ConnectingToTelegram] = "Connecting to Telegram",
        [Text.CouldNotFetchFullSize] = "Could not download the full-size file",
        [Text.ViewerPlay] = "Play",
        [Text.ViewerPlayWithKey] = "Play (Space)",
        [Text.ViewerPause] = "Pause",
        [Text.ViewerPauseWithKey] = "Pause (Space)",
        [Text.ViewerMute] = "Mute",
        [Text.ViewerUnmute] = "Unmute",
        [Text.ViewerVolume] = "Volume",
        [Text.ViewerPosition] = "Position",
        [Text.ViewerFullScreen] = "Full screen",
        [Text.ViewerFullScreenWithKey] = "Full screen (F)",
        [Text.ViewerLeaveFullScreen] = "Leave full screen",
        [Text.ViewerLeaveFullScreenWithKey] = "Leave full screen (Esc)",
        [Text.VideoFileMissing] =
            "The file behind this video is no longer on this disk. Open it again to download it from the channel.",
        [Text.VideoAccessDenied] = "Windows would not let Galvabex read this video's file.",
        [Text.VideoUnsupportedContainer] = "Windows did not recognise this file as a video it can play.",
        [Text.VideoMissingCodec] =
            "Windows has no decoder for this video. A recording in HEVC (H.265) needs the HEVC Video Extensions from the Microsoft Store. The file is not damaged; only the codec is missing.",
        [Text.VideoNetworkError] = "Could not download this video from Telegram. Check your internet connection.",
        [Text.VideoAborted] = "Playback was stopped.",
        [Text.VideoDecodingError] = "Windows could not decode this video.",
        [Text.VideoWouldNotPlay] = "This video would not play.",
        [Text.VideoWithCode] = "{0} ({1})",
        [Text.Today] = "Today",
        [Text.Yesterday] = "Yesterday",

        [Text.IntroWelcome] =
            "Your photographs, backed up to your own Telegram channel and mirrored to a folder you own.",
        [Text.IntroSignIn] = "Sign in to Telegram",
        [Text.Back] = "Back",
        [Text.TryAgain] = "Try again",
        [Text.TelegramNotStartedYet] =
            "Galvabex is still connecting to Telegram. Give it a moment and try again.",
        [Text.SigningOut] = "Signing out…",
        [Text.SignedInFullStop] = "Signed in.",
        [Text.ConnectingEllipsis] = "Connecting…",

        [Text.QrHeading] = "Scan from Telegram on your phone",
        [Text.QrStepOpenTelegram] = "Open Telegram on your phone",
        [Text.QrStepGoToDevices] = "Go to Settings › Devices › Link Desktop Device",
        [Text.QrStepScan] = "Point your phone's camera at this QR code",
        [Text.QrUsePhoneNumber] = "Sign in with phone number",
        [Text.PhoneCountry] = "Country",
        [Text.PhoneNumberPlaceholder] = "Your phone number",

        [Text.PhoneTitle] = "Your Phone Number",
        [Text.PhoneDescription] = "Please confirm your country code\nand enter your phone number.",
        [Text.ButtonNext] = "Next",
        [Text.QuickLoginWithQr] = "Quick sign-in with QR code",
        [Text.EnterYourPhoneNumber] = "Enter your phone number, with its country code.",
        [Text.EnterTheCode] = "Enter the code",
        [Text.TypeTheCodeTelegramSent] = "Type the code Telegram sent you.",
        [Text.CodePlaceholder] = "Code",
        [Text.CodePlaceholderWord] = "The word from the SMS",
        [Text.CodePlaceholderPhrase] = "The phrase from the SMS",
        [Text.DeliveryTelegramApp] =
            "A code was sent via Telegram to your other devices, if you have any connected.",
        [Text.DeliverySms] = "We've sent an activation code to your phone. Please enter it below.",
        [Text.DeliveryCall] = "Telegram is calling you. The code is the last digits of the calling number.",
        [Text.DeliveryFragment] = "The code was sent through Fragment.",

        [Text.DeliveryOther] = "Telegram sent you a code.",
        [Text.DeliveryWord] = "Telegram sent one word to your phone by SMS. Type the whole word below.",
        [Text.DeliveryPhrase] = "Telegram sent a phrase to your phone by SMS. Type all of it below.",

        [Text.BeginsWith] = "{0} It begins with \"{1}\".",
        [Text.WaitBeforeResend] = "You can request a new code in {0}",
        [Text.ResendBySms] = "Send code via SMS",
        [Text.ResendByCall] = "Call me",
        [Text.ResendAgain] = "Send the code again",
        [Text.NoResend] =
            "Telegram has no other way to send this code. Start again to try a different number.",
        [Text.PasswordTitle] = "Cloud password check",
        [Text.PasswordPrompt] = "Please enter your cloud password.",
        [Text.PasswordPlaceholder] = "Password",
        [Text.RecoveryCodePlaceholder] = "Recovery code",
        [Text.PasswordHint] = "Hint: {0}",
        [Text.ForgotPassword] = "Forgot password?",
        [Text.UnableToAccessEmail] = "Unable to access your email?",
        [Text.NoEmailAccess] =
            "Without that email address, this password can only be changed from Telegram on a device you are still signed in on.",
        [Text.NoRecoveryEmail] =
            "No recovery email on this account. Change the password in Telegram, on a device still signed in.",
        [Text.RecoveryPromptWithAddress] = "Please enter the code from the email\n{0}",
        [Text.RecoveryPrompt] = "Please enter the code Telegram emailed to your recovery address.",
        [Text.TypeTheCodeTelegramEmailed] = "Type the code Telegram emailed you.",
        [Text.RegisterTitle] = "Your Info",
        [Text.RegisterDescription] = "Please enter your name.",
        [Text.FirstNamePlaceholder] = "First name",
        [Text.LastNamePlaceholder] = "Last name",
        [Text.SignUp] = "Sign Up",
        [Text.TermsAcceptance] =
            "Creating the account accepts these terms. Telegram has no separate agreement step.",
        [Text.NoTerms] =
            "Telegram did not send its terms of service with this sign-up. Creating the account accepts them all the same.",
        [Text.FirstNameRequired] = "Telegram needs a first name for the account.",
        [Text.AddLoginEmail] = "Add a login email",
        [Text.EmailAddressPrompt] =
            "Telegram wants an email address on this account before it will send a code.",
        [Text.EmailAddressPlaceholder] = "Email address",
        [Text.TypeEmailAddress] = "Type the email address to sign in with.",
        [Text.EmailCodePromptWithAddress] = "Telegram sent a code to\n{0}",
        [Text.EmailCodePrompt] = "Telegram sent a code to the login email address on this account.",
        [Text.FloodWait] = "Telegram is limiting this number. Try again in {0}.",
        [Text.DurationSecondsOne] = "{0} second",
        [Text.DurationSecondsFew] = "{0} seconds",
        [Text.DurationSecondsMany] = "{0} seconds",
        [Text.DurationMinutesOne] = "{0} minute",
        [Text.DurationMinutesFew] = "{0} minutes",
        [Text.DurationMinutesMany] = "{0} minutes",
        [Text.DurationHoursOne] = "{0} hour",
        [Text.DurationHoursFew] = "{0} hours",
        [Text.DurationHoursMany] = "{0} hours",
        [Text.SomethingWentWrong] = "Something went wrong. Try again.",
        [Text.TelegramRefused] = "Telegram refused the request: {0}",

        // RPC error names, read out.
        [Text.ErrorPhoneNumberInvalid] =
            "Telegram does not recognise that number. Check the country code and the digits.",
        [Text.ErrorPhoneNumberBanned] =
            "That number is banned from Telegram. Only Telegram support can undo that.",
        [Text.ErrorPhoneNumberFlood] = "Too many sign-ins from that number today. Try again tomorrow.",
        [Text.ErrorPhoneNumberOccupied] =
            "That number already belongs to a Telegram account. Sign in to it instead of registering.",
        [Text.ErrorPhoneCodeInvalid] = "That code is not right. Check it and type it again.",
        [Text.ErrorPhoneCodeExpired] = "That code has expired. Ask for a new one.",
        [Text.ErrorPasswordWrong] = "That password is not right.",
        [Text.ErrorPasswordRecoveryNotAvailable] =
            "This account has no recovery email address, so the password cannot be reset from here. Use Telegram on a device you are still signed in on.",
        [Text.ErrorPasswordRecoveryExpired] = "That recovery code has expired. Ask for a new one.",
        [Text.ErrorSignInExpired] = "That sign-in attempt has expired. Start again.",
        [Text.ErrorEmailAddressInvalid] = "Telegram does not accept that email address.",
        [Text.ErrorEmailNotAllowed] = "Telegram will not accept that email address for this account.",
        [Text.ErrorFirstNameInvalid] = "Telegram does not accept that first name.",
        [Text.ErrorLastNameInvalid] = "Telegram does not accept that last name.",
        [Text.ErrorAuthRestart] = "Telegram asked this sign-in to start over. Enter your number again.",
        [Text.ErrorChatNotFound] =
            "That storage channel is not in this account. Looking for one that is.",
        [Text.ErrorUnexpectedState] = "Galvabex and Telegram lost track of each other. Start again.",
    }.ToFrozenDictionary();
}
