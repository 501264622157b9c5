// Stand-in for the TDLib .NET binding's TdApi classes: only the requests, objects and updates this
// project sends and reads, with TDLib's JSON names (snake_case fields, "@type" the camelCase class
// name). Written from this project's callers.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TdLib;

public static partial class TdApi
{
    /// <summary>Every TDLib object: its "@type" on the wire, and the "@extra" tag a request's answer echoes.</summary>
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    public abstract class Object
    {
        [JsonProperty("@type")]
        public string DataType => NameOf(GetType());

        [JsonProperty("@extra")]
        public string? Extra { get; set; }

        internal static string NameOf(Type type) => char.ToLowerInvariant(type.Name[0]) + type.Name[1..];
    }

    /// <summary>A request whose answer is a <typeparamref name="T"/>.</summary>
    public abstract class Function<T> : Object where T : Object;

    public sealed class Ok : Object;

    public sealed class Error : Object
    {
        public int Code { get; set; }
        public string Message { get; set; } = "";
    }

    // --- sign-in requests --------------------------------------------------------------------------

    public sealed class SetTdlibParameters : Function<Ok>
    {
        public string? DatabaseDirectory { get; set; }
        public string? FilesDirectory { get; set; }
        public byte[]? DatabaseEncryptionKey { get; set; }
        public bool UseFileDatabase { get; set; }
        public bool UseChatInfoDatabase { get; set; }
        public bool UseMessageDatabase { get; set; }
        public bool UseSecretChats { get; set; }
        public int ApiId { get; set; }
        public string? ApiHash { get; set; }
        public string? SystemLanguageCode { get; set; }
        public string? DeviceModel { get; set; }
        public string? SystemVersion { get; set; }
        public string? ApplicationVersion { get; set; }
    }

    public sealed class GetAuthorizationState : Function<AuthorizationState>;
    public sealed class SetAuthenticationPhoneNumber : Function<Ok> { public string? PhoneNumber { get; set; } }
    public sealed class CheckAuthenticationCode : Function<Ok> { public string? Code { get; set; } }
    public sealed class ResendAuthenticationCode : Function<Ok>;
    public sealed class RequestQrCodeAuthentication : Function<Ok> { public long[] OtherUserIds { get; set; } = []; }
    public sealed class CheckAuthenticationPassword : Function<Ok> { public string? Password { get; set; } }
    public sealed class RequestAuthenticationPasswordRecovery : Function<Ok>;

    public sealed class RecoverAuthenticationPassword : Function<Ok>
    {
        public string? RecoveryCode { get; set; }
        public string? NewPassword { get; set; }
        public string? NewHint { get; set; }
    }

    public sealed class RegisterUser : Function<Ok>
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public bool DisableNotification { get; set; }
    }

    public sealed class SetAuthenticationEmailAddress : Function<Ok> { public string? EmailAddress { get; set; } }
    public sealed class CheckAuthenticationEmailCode : Function<Ok> { public EmailAddressAuthentication? Code { get; set; } }
    public sealed class LogOut : Function<Ok>;
    public sealed class Close : Function<Ok>;

    public abstract class EmailAddressAuthentication : Object
    {
        public sealed class EmailAddressAuthenticationCode : EmailAddressAuthentication { public string? Code { get; set; } }
    }

    // --- sign-in states ----------------------------------------------------------------------------

    public abstract class AuthorizationState : Object
    {
        public sealed class AuthorizationStateWaitTdlibParameters : AuthorizationState;
        public sealed class AuthorizationStateWaitPhoneNumber : AuthorizationState;
        public sealed class AuthorizationStateWaitCode : AuthorizationState { public AuthenticationCodeInfo? CodeInfo { get; set; } }

        public sealed class AuthorizationStateWaitPassword : AuthorizationState
        {
            public string? PasswordHint { get; set; }
            public bool HasRecoveryEmailAddress { get; set; }
            public string? RecoveryEmailAddressPattern { get; set; }
        }

        public sealed class AuthorizationStateWaitRegistration : AuthorizationState { public TermsOfService? TermsOfService { get; set; } }
        public sealed class AuthorizationStateWaitEmailAddress : AuthorizationState;
        public sealed class AuthorizationStateWaitEmailCode : AuthorizationState { public EmailAddressAuthenticationCodeInfo? CodeInfo { get; set; } }
        public sealed class AuthorizationStateWaitOtherDeviceConfirmation : AuthorizationState { public string? Link { get; set; } }
        public sealed class AuthorizationStateWaitPremiumPurchase : AuthorizationState;
        public sealed class AuthorizationStateReady : AuthorizationState;
        public sealed class AuthorizationStateLoggingOut : AuthorizationState;
        public sealed class AuthorizationStateClosing : AuthorizationState;
        public sealed class AuthorizationStateClosed : AuthorizationState;
    }

    public sealed class AuthenticationCodeInfo : Object
    {
        public string? PhoneNumber { get; set; }
        public AuthenticationCodeType? Type { get; set; }
        public AuthenticationCodeType? NextType { get; set; }
        public int Timeout { get; set; }
    }

    public abstract class AuthenticationCodeType : Object
    {
        public sealed class AuthenticationCodeTypeTelegramMessage : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeSms : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeSmsWord : AuthenticationCodeType { public string? FirstLetter { get; set; } }
        public sealed class AuthenticationCodeTypeSmsPhrase : AuthenticationCodeType { public string? FirstWord { get; set; } }
        public sealed class AuthenticationCodeTypeCall : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeFlashCall : AuthenticationCodeType;
        public sealed class AuthenticationCodeTypeMissedCall : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeFragment : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeFirebaseAndroid : AuthenticationCodeType { public int Length { get; set; } }
        public sealed class AuthenticationCodeTypeFirebaseIos : AuthenticationCodeType { public int Length { get; set; } }
    }

    public sealed class EmailAddressAuthenticationCodeInfo : Object { public string? EmailAddressPattern { get; set; } }
    public sealed class TermsOfService : Object { public FormattedText? Text { get; set; } }
    public sealed class FormattedText : Object { public string? Text { get; set; } }

    // --- chats and messages ------------------------------------------------------------------------

    public sealed class LoadChats : Function<Ok> { public int Limit { get; set; } }
    public sealed class GetChats : Function<Chats> { public int Limit { get; set; } }
    public sealed class GetChat : Function<Chat> { public long ChatId { get; set; } }
    public sealed class OpenChat : Function<Ok> { public long ChatId { get; set; } }
    public sealed class CloseChat : Function<Ok> { public long ChatId { get; set; } }
    public sealed class GetSupergroup : Function<Supergroup> { public long SupergroupId { get; set; } }

    public sealed class GetChatHistory : Function<Messages>
    {
        public long ChatId { get; set; }
        public long FromMessageId { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public bool OnlyLocal { get; set; }
    }

    public sealed class GetChatMessageCount : Function<Count>
    {
        public long ChatId { get; set; }
        public SearchMessagesFilter? Filter { get; set; }
        public bool ReturnLocal { get; set; }
    }

    public sealed class GetMessages : Function<Messages>
    {
        public long ChatId { get; set; }
        public long[] MessageIds { get; set; } = [];
    }

    public sealed class GetMessage : Function<Message>
    {
        public long ChatId { get; set; }
        public long MessageId { get; set; }
    }

    public sealed class DeleteMessages : Function<Ok>
    {
        public long ChatId { get; set; }
        public long[] MessageIds { get; set; } = [];
        public bool Revoke { get; set; }
    }

    public sealed class Chats : Object { public long[] ChatIds { get; set; } = []; }

    public sealed class Chat : Object
    {
        public long Id { get; set; }
        public ChatType? Type { get; set; }
        public string? Title { get; set; }
        public Message? LastMessage { get; set; }
        public bool CanBeDeletedForAllUsers { get; set; }
    }

    /// <summary>
    /// Only the supergroup kind is defined in this stub. TDLib's binding has a class for private,
    /// basic group and secret chats too, whereas here a chat of any other kind makes the Converter
    /// throw a JsonSerializationException.
    /// </summary>
    public abstract class ChatType : Object
    {
        public sealed class ChatTypeSupergroup : ChatType { public long SupergroupId { get; set; } }
    }

    public sealed class Supergroup : Object { public ChatMemberStatus? Status { get; set; } }

    /// <summary>
    /// Only creator and member exist here. TDLib's binding also has administrator, restricted, left
    /// and banned, and any of those arriving makes this stub's Converter throw.
    /// </summary>
    public abstract class ChatMemberStatus : Object
    {
        public sealed class ChatMemberStatusCreator : ChatMemberStatus;
        public sealed class ChatMemberStatusMember : ChatMemberStatus;
    }

    public abstract class SearchMessagesFilter : Object
    {
        public sealed class SearchMessagesFilterPhotoAndVideo : SearchMessagesFilter;
        public sealed class SearchMessagesFilterDocument : SearchMessagesFilter;
    }

    public sealed class Count : Object
    {
        [JsonProperty("count")]
        public int Count_ { get; set; }
    }

    public sealed class Messages : Object
    {
        /// <summary>A message that could not be found is a null entry.</summary>
        [JsonProperty("messages")]
        public Message[] Messages_ { get; set; } = [];
    }

    public sealed class Message : Object
    {
        public long Id { get; set; }
        public long ChatId { get; set; }
        public MessageContent? Content { get; set; }
    }

    public abstract class MessageContent : Object
    {
        public sealed class MessagePhoto : MessageContent
        {
            public Photo? Photo { get; set; }
            public FormattedText? Caption { get; set; }
        }

        public sealed class MessageVideo : MessageContent
        {
            public Video? Video { get; set; }
            public FormattedText? Caption { get; set; }
        }

        public sealed class MessageDocument : MessageContent
        {
            public Document? Document { get; set; }
            public FormattedText? Caption { get; set; }
        }
    }

    public sealed class Photo : Object
    {
        public Minithumbnail? Minithumbnail { get; set; }
        public PhotoSize[] Sizes { get; set; } = [];
    }

    public sealed class PhotoSize : Object
    {
        public File? Photo { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public sealed class Video : Object
    {
        public int Duration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string? FileName { get; set; }
        public string? MimeType { get; set; }
        public bool SupportsStreaming { get; set; }
        public Minithumbnail? Minithumbnail { get; set; }
        public Thumbnail? Thumbnail { get; set; }

        [JsonProperty("video")]
        public File? Video_ { get; set; }
    }

    public sealed class Document : Object
    {
        public string? FileName { get; set; }
        public string? MimeType { get; set; }
        public Minithumbnail? Minithumbnail { get; set; }
        public Thumbnail? Thumbnail { get; set; }

        [JsonProperty("document")]
        public File? Document_ { get; set; }
    }

    public sealed class Minithumbnail : Object
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[]? Data { get; set; }
    }

    public sealed class Thumbnail : Object
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public File? File { get; set; }
    }

    // --- files and storage -------------------------------------------------------------------------

    public sealed class DownloadFile : Function<File>
    {
        public int FileId { get; set; }
        public int Priority { get; set; }
        public long Offset { get; set; }
        public long Limit { get; set; }
        public bool Synchronous { get; set; }
    }

    public sealed class DeleteFile : Function<Ok> { public int FileId { get; set; } }

    public sealed class File : Object
    {
        public int Id { get; set; }
        public long Size { get; set; }
        public LocalFile? Local { get; set; }
    }

    public sealed class LocalFile : Object
    {
        public string? Path { get; set; }
        public bool IsDownloadingCompleted { get; set; }
        public long DownloadedSize { get; set; }
    }

    public sealed class GetStorageStatisticsFast : Function<StorageStatisticsFast>;

    public sealed class StorageStatisticsFast : Object
    {
        public long FilesSize { get; set; }
    }

    public sealed class OptimizeStorage : Function<StorageStatistics>
    {
        public long Size { get; set; }
        public int Ttl { get; set; }
        public int Count { get; set; }
        public int ImmunityDelay { get; set; }
        public FileType[] FileTypes { get; set; } = [];
        public long[] ChatIds { get; set; } = [];
        public long[] ExcludeChatIds { get; set; } = [];
        public bool ReturnDeletedFileStatistics { get; set; }
        public int ChatLimit { get; set; }
    }

    /// <summary>
    /// This stub declares no concrete file type, unlike TDLib's binding with its photo, video,
    /// document and other file types, so no file type can be named in an OptimizeStorage request
    /// here.
    /// </summary>
    public abstract class FileType : Object;

    /// <summary>
    /// Empty in this stub, unlike TDLib's storageStatistics, which carries the total size, the file
    /// count and a per-chat breakdown. Whatever OptimizeStorage answers is read into an object with
    /// nothing on it.
    /// </summary>
    public sealed class StorageStatistics : Object;

    // --- the account -------------------------------------------------------------------------------

    public sealed class GetMe : Function<User>;

    public sealed class User : Object
    {
        public long Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public Usernames? Usernames { get; set; }
        public string? PhoneNumber { get; set; }
        public ProfilePhoto? ProfilePhoto { get; set; }
        public bool IsPremium { get; set; }
    }

    public sealed class Usernames : Object { public string[] ActiveUsernames { get; set; } = []; }

    public sealed class ProfilePhoto : Object { public File? Small { get; set; } }

    public sealed class GetCountries : Function<Countries>;

    public sealed class Countries : Object
    {
        [JsonProperty("countries")]
        public CountryInfo[] Countries_ { get; set; } = [];
    }

    public sealed class CountryInfo : Object
    {
        public string? Name { get; set; }
        public string? EnglishName { get; set; }
        public bool IsHidden { get; set; }
        public string[] CallingCodes { get; set; } = [];
    }

    // --- updates -----------------------------------------------------------------------------------

    public abstract class Update : Object
    {
        public sealed class UpdateAuthorizationState : Update { public AuthorizationState? AuthorizationState { get; set; } }
        public sealed class UpdateNewMessage : Update { public Message? Message { get; set; } }

        public sealed class UpdateDeleteMessages : Update
        {
            public long ChatId { get; set; }
            public long[] MessageIds { get; set; } = [];
            public bool IsPermanent { get; set; }
            public bool FromCache { get; set; }
        }

        public sealed class UpdateFile : Update { public File? File { get; set; } }
    }
}
