/*
 * Holds the Ukrainian wording for every Text key the table lists. The entries are built once into
 * an ordinary Dictionary and then frozen into a read-only lookup that lives for the rest of the
 * process. Many strings carry numbered placeholders such as {0}, {1} and {2}, which are filled in
 * by whoever formats them. Counted phrases come in One, Few and Many variants that hold the
 * Ukrainian singular, paucal and plural forms, for example файл, файли, файлів. Some variant pairs
 * read the same because the Ukrainian forms coincide, as with повідомлення for One and Few.
 */
using System.Collections.Frozen;
using System.Collections.Generic;

namespace Galvabex.App.Localisation;

/// <summary>
/// The Ukrainian dictionary.
/// </summary>
internal static class UkrainianText
{
    /// <summary>
    /// The static initializer runs once, when the class is first used. It fills a Dictionary
    /// through indexer assignments. Because of that, a key that appears twice does not throw: its
    /// later value silently replaces the earlier one. ToFrozenDictionary then copies the pairs into
    /// a FrozenDictionary, which trades a slower one-time build for faster reads and cannot be
    /// changed afterwards. A Text value with no entry here makes the indexer throw
    /// KeyNotFoundException, whereas TryGetValue returns false. Strings keep literal \n line breaks
    /// and «» quotes. Long strings are joined with + from constant pieces.
    /// </summary>
    public static FrozenDictionary<Text, string> Table { get; } = new Dictionary<Text, string>
    {
        // Opening the library
        [Text.NoLibraryYet] = "Бібліотеки ще немає",
        [Text.LibraryWillNotOpen] =
            "Galvabex не може відкрити свою бібліотеку.\n\n{0}\n\n{1}\n\n"
            + "Закрийте будь-яку іншу копію Galvabex і запустіть його знову. Нічого не "
            + "втрачено: ваші фотографії лишаються в каналі, а все вже скопійоване лежить у "
            + "вашій теці.",
        [Text.LibraryOpenFailureUnknown] = "Не вдалося відкрити файл.",
        [Text.LibraryCouldNotBeMoved] =
            "Не вдалося перемістити вашу бібліотеку в {0}. {1}",
        [Text.LibraryCheckpointFailed] =
            "Не вдалося відкрити {0}, тому нічого не переміщено. Ваша бібліотека "
            + "залишилася там, де була.",

        // The panel
        [Text.MainMenu] = "Головне меню",
        [Text.PaneGallery] = "Галерея",
        [Text.PaneMirrorFolder] = "Синхронізація",
        [Text.PaneSettings] = "Налаштування",

        // Account
        [Text.PaneAccount] = "Мій акаунт",
        [Text.AccountInCloud] = "У хмарі",
        [Text.AccountOnComputer] = "На цьому комп'ютері",
        [Text.AccountTotal] = "Всього",
        [Text.AccountPhotos] = "Фото",
        [Text.AccountVideos] = "Відео",
        [Text.AccountDisk] = "Диск {0}",
        [Text.AccountInFolder] = "Копії в теці",
        [Text.AccountNoFolder] = "Теку для копій ще не вибрано.",
        [Text.AccountTelegramSection] = "Telegram",
        [Text.AccountPremium] = "Telegram Premium",
        [Text.AccountPremiumOn] = "Підключено",
        [Text.AccountPremiumOff] = "Не підключено",
        [Text.AccountPremiumFast] = "Файли завантажуються на повній швидкості.",
        [Text.AccountPremiumSlow] =
            "З Telegram Premium файли завантажуються швидше.",

        // Downloads
        [Text.PaneDownloads] = "Завантаження",
        [Text.DownloadsNothingYet] = "Поки нічого не завантажувалося.",
        [Text.DownloadsProgress] = "Завантажено {0} з {1}",
        [Text.DownloadsAllDone] = "Завантаження завершено",
        [Text.DownloadsSomeLeft] =
            "Не завантажено: {0}. Galvabex спробує ще раз під час наступної синхронізації.",
        [Text.TransferFetching] = "Завантажується",
        [Text.TransferDone] = "У теці",
        [Text.TransferSkipped] = "Недоступно",
        [Text.TransferFailed] = "Не завантажено",
        [Text.TransferStopped] = "Перервано",
        [Text.TransferBytesOf] = "{0} з {1}",
        [Text.DownloadsPausedAt] = "На паузі: {0} з {1}",
        [Text.DownloadsStoppedAt] = "Перервано на {0} з {1}",
        [Text.DownloadsPause] = "Пауза",
        [Text.DownloadsResume] = "Продовжити",
        [Text.DownloadsStop] = "Перервати",

        // Sizes
        [Text.SizeBytes] = "{0} Б",
        [Text.SizeKilobytes] = "{0} КБ",
        [Text.SizeMegabytes] = "{0} МБ",
        [Text.SizeGigabytes] = "{0} ГБ",

        // Density
        [Text.TilesSmall] = "Малі плитки",
        [Text.TilesMedium] = "Середні плитки",
        [Text.TilesLarge] = "Великі плитки",

        // Selection
        [Text.SelectionCountOne] = "Вибрано {0} файл",
        [Text.SelectionCountFew] = "Вибрано {0} файли",
        [Text.SelectionCountMany] = "Вибрано {0} файлів",
        [Text.SelectionClear] = "Зняти виділення",
        [Text.SelectionClearWithKey] = "Зняти виділення (Esc)",
        [Text.SelectionDeselect] = "Прибрати з виділення",

        // Selecting a whole day
        [Text.SelectionSelectDay] = "Вибрати весь день",
        [Text.SelectionClearDay] = "Зняти виділення з цього дня",

        // Menus
        [Text.MenuOpen] = "Відкрити",
        [Text.MenuCopyToFolder] = "Скопіювати до теки",
        [Text.MenuDelete] = "Видалити…",
        [Text.MenuSaveACopy] = "Зберегти як…",
        [Text.MenuShowInExplorer] = "Показати в Провіднику",
        [Text.MenuSelect] = "Вибрати",

        // Copying and saving a selection
        [Text.CopyingToFolderOne] = "Копіюємо {0} файл до вашої теки",
        [Text.CopyingToFolderFew] = "Копіюємо {0} файли до вашої теки",
        [Text.CopyingToFolderMany] = "Копіюємо {0} файлів до вашої теки",
        [Text.SavingCopies] = "Зберігаємо {0} з {1}",
        [Text.SavedCopiesOne] = "Збережено {0} файл",
        [Text.SavedCopiesFew] = "Збережено {0} файли",
        [Text.SavedCopiesMany] = "Збережено {0} файлів",
        [Text.SaveCopyPartly] = "Збережено {0} з {1}. Решту зберегти не вдалося.",
        [Text.SaveCopyNoneSaved] = "До цієї теки не вдалося зберегти нічого.",
        [Text.MirrorFileMissing] = "Цього файлу вже немає у вашій теці.",

        // Deleting
        [Text.DeleteWhereTitleOne] = "Звідки видалити {0} файл?",
        [Text.DeleteWhereTitleFew] = "Звідки видалити {0} файли?",
        [Text.DeleteWhereTitleMany] = "Звідки видалити {0} файлів?",
        [Text.DeleteScopeDevice] = "З цього комп'ютера",
        [Text.DeleteScopeDeviceDetail] = "Файли буде переміщено до кошика. У каналі все залишиться.",
        [Text.DeleteScopeCloud] = "З каналу",
        [Text.DeleteScopeCloudDetail] = "Копії в теці на цьому комп'ютері залишаться.",
        [Text.DeleteScopeEverywhere] = "Звідусіль",
        [Text.DeleteScopeEverywhereDetail] =
            "З каналу назавжди, а файли з теки підуть до кошика.",
        [Text.DeleteLastCopyOne] = "{0} з них зникне назавжди: іншої копії немає.",
        [Text.DeleteLastCopyFew] = "{0} з них зникнуть назавжди: іншої копії немає.",
        [Text.DeleteLastCopyMany] = "{0} з них зникнуть назавжди: іншої копії немає.",
        [Text.DeleteOnlyCopy] = "Іншої копії немає: файл зникне назавжди.",
        [Text.DeletingFromChannel] = "Видаляємо з каналу: {0} з {1}",
        [Text.RemovingFromFolder] = "Прибираємо з теки: {0} з {1}",
        [Text.DeletedFromChannelOne] = "З каналу видалено {0} файл",
        [Text.DeletedFromChannelFew] = "З каналу видалено {0} файли",
        [Text.DeletedFromChannelMany] = "З каналу видалено {0} файлів",
        [Text.DeleteFromChannelPartly] =
            "Видалено {0} з {1}. Решту Telegram видалити не дозволив, тому вони "
            + "лишилися в каналі.",
        [Text.DeleteFromChannelNotAllowed] =
            "Цей акаунт не може видаляти повідомлення в цьому каналі.",
        [Text.RemovedFromFolderOne] = "З теки прибрано {0} файл",
        [Text.RemovedFromFolderFew] = "З теки прибрано {0} файли",
        [Text.RemovedFromFolderMany] = "З теки прибрано {0} файлів",
        [Text.RemoveFromFolderPartly] =
            "Прибрано {0} з {1}. Решту не вдалося перемістити до кошика.",
        [Text.RemoveFromFolderNone] = "Не вдалося перемістити файли до кошика.",

        // Choosing the storage channel
        [Text.WhichChannelTitle] = "У якому каналі ваші фотографії?",
        [Text.UseThisOne] = "Вибрати цей",
        [Text.NotNow] = "Не зараз",
        [Text.ChannelCandidate] = "{0} (повідомлень Galvabex: {1} з {2})",
        [Text.ChannelCandidateOwned] =
            "{0} (повідомлень Galvabex: {1} з {2}; канал створили ви)",

        // Signing out
        [Text.LogOutTitle] = "Вийти з акаунта?",
        [Text.LogOutBody] =
            "Ваші фотографії залишаться в каналі, а скопійовані файли збережуться у "
            + "вашій теці. Щоб знову побачити їх тут, доведеться увійти ще раз.",
        [Text.LogOut] = "Вийти з акаунта",
        [Text.Cancel] = "Скасувати",
        [Text.StillSignedInTitle] = "Вихід не виконано",
        [Text.Close] = "Закрити",

        // Appearance
        [Text.ThemeLabel] = "Тема",
        [Text.LanguageLabel] = "Мова",
        [Text.ThemeNight] = "Ніч",
        [Text.ThemeDay] = "День",
        [Text.ThemeMatchWindows] = "Як у Windows",
        [Text.ChooserSelected] = "Вибрано",

        // Language pack languages keep their own name in every language.
        [Text.LanguageEnglish] = "English",
        [Text.LanguageRussian] = "Русский",
        [Text.LanguageUkrainian] = "Українська",

        // The settings page
        [Text.ChooseAChannel] = "Вибрати канал",
        [Text.NoStorageChannelChosen] = "Канал для зберігання не вибрано",
        [Text.ReadingChannelNumbered] = "Канал для зберігання: {0}",
        [Text.SettingsVersionLine] = "Galvabex {0} · {1}",
        [Text.MenuVersion] = "Версія {0}",
        [Text.MenuVersionAndStatus] = "Версія {0} · {1}",
        [Text.NightMode] = "Нічний режим",
        [Text.SignedIn] = "Вхід виконано",
        [Text.SignedInNoName] =
            "Вхід виконано. Telegram ще не повідомив, який це акаунт.",
        [Text.SignedInAs] = "Ви увійшли як {0}",
        [Text.NotSignedIn] = "Вхід не виконано",
        [Text.NoFolderChosenYet] = "Теку ще не вибрано",
        [Text.ChooseAFolder] = "Вибрати теку",
        [Text.CopyTheLibraryIntoIt] = "Скопіювати бібліотеку",
        [Text.MirrorInsideCloudWarning] =
            "Ця тека розташована в {0}: усе, що сюди скопіюється, потрапить і в цю "
            + "хмару. Якщо ви цього не хочете, виберіть іншу теку.",
        [Text.ACloudFolder] = "хмарному сховищі",
        [Text.MirrorInsideCloudStatus] = "Ця тека розташована в {0}",
        [Text.MirrorCounts] =
            "Скопійовано: {0}, залишилося: {1}, вилучено вами: {2}",
        [Text.MirrorReady] = "Готово",
        [Text.MirrorStopped] = "Зупинено",
        [Text.MirrorIndexWillNotOpen] =
            "Не вдалося відкрити дані синхронізації, тож копіювання неможливе. Спробуйте "
            + "перезапустити Galvabex.",
        [Text.MirrorHasNoIndex] =
            "Дані синхронізації не знайдено, тож копіювання неможливе. Спробуйте перезапустити "
            + "Galvabex.",
        [Text.MirrorScanIncomplete] =
            "Не вдалося прочитати теку до кінця; нічого не змінено",
        [Text.MirrorDeclineBrake] =
            "У теці бракує файлів: {0}. Їх можна завантажити знову.",
        [Text.MirrorNotEnoughRoom] = "Недостатньо місця на цьому диску",
        [Text.MirrorProgress] = "Скопійовано: {0}, залишилося: {1}",
        [Text.MirrorUpToDate] = "Тека актуальна. Файлів: {0}.",
        [Text.MirrorFailed] = "Копіювання зупинилося через помилку: {0}",
        [Text.MirrorRefetchMissing] = "Завантажити відсутні знову",
        [Text.AutoSync] = "Автоматична синхронізація",
        [Text.AutoSyncDetail] = "Копіювати файли з каналу в теку автоматично",
        [Text.SettingsAboutSection] = "Про застосунок",
        [Text.WebsiteLabel] = "Сайт:",
        [Text.LookingForStorageChannel] = "Шукаємо канал для зберігання",
        [Text.LookingThroughChats] = "Переглядаємо ваші чати",
        [Text.ChatsSoFar] = "Переглядаємо ваші чати: уже {0}",
        [Text.ChatsOfTotal] = "Переглядаємо ваші чати: {0} з {1}",
        [Text.ChatsSoFarChannelsOne] = "Переглядаємо ваші чати: уже {0}, знайдено {1} канал",
        [Text.ChatsSoFarChannelsFew] = "Переглядаємо ваші чати: уже {0}, знайдено {1} канали",
        [Text.ChatsSoFarChannelsMany] = "Переглядаємо ваші чати: уже {0}, знайдено {1} каналів",
        [Text.ChatsOfTotalChannelsOne] =
            "Переглядаємо ваші чати: {0} з {1}, знайдено {2} канал",
        [Text.ChatsOfTotalChannelsFew] =
            "Переглядаємо ваші чати: {0} з {1}, знайдено {2} канали",
        [Text.ChatsOfTotalChannelsMany] =
            "Переглядаємо ваші чати: {0} з {1}, знайдено {2} каналів",
        [Text.NoStorageChannelInAccount] =
            "У цьому акаунті немає каналу для зберігання. Спочатку зробіть резервну копію "
            + "через Galvabex на телефоні.",
        [Text.ChooseWhichChannel] = "Виберіть канал, у якому зберігаються ваші фотографії",
        [Text.WaitingForChannelChoice] =
            "Чекаємо на вибір каналу. Запитати ще раз можна в налаштуваннях.",
        [Text.ReadingChannel] = "Читаємо канал",
        [Text.ReadingChannelMessagesOne] = "Читаємо канал: уже {0} повідомлення",
        [Text.ReadingChannelMessagesFew] = "Читаємо канал: уже {0} повідомлення",
        [Text.ReadingChannelMessagesMany] = "Читаємо канал: уже {0} повідомлень",
        [Text.ChannelReadInterrupted] =
            "Канал не вдалося прочитати до кінця. Galvabex спробує ще раз.",
        [Text.ChannelCatchingUp] =
            "Telegram ще оновлює канал, галерею поки не оновлено",
        [Text.LibraryUpToDate] = "Бібліотека актуальна",
        [Text.ChannelDeletionBrake] =
            "З каналу зникло файлів: {0}. Про всяк випадок галерею не змінено.",
        [Text.ChannelReadCounts] = "Нових: {0}, уже в галереї: {1}",
        [Text.Connecting] = "Підключення",
        [Text.TelegramNotRunning] =
            "Немає з'єднання з Telegram. Зачекайте трохи та спробуйте ще раз.",
        [Text.AccountNotNamed] =
            "Telegram не повідомив, який це акаунт, тож нічого не прочитано. Перевірте "
            + "з'єднання та запустіть Galvabex знову.",
        [Text.NotConnectedToTelegram] = "Немає з'єднання з Telegram",
        [Text.RunningFromBuildDirectory] =
            "Запущено з каталогу збірки, тож оновлення не застосовуються",
        [Text.UpdateUpToDate] = "Оновлень немає",
        [Text.UpdateAvailable] = "Доступна версія {0}",
        [Text.UpdateFeedUnreachable] = "Не вдалося перевірити оновлення: {0}",
        [Text.UpdateNow] = "Оновити",
        [Text.UpdateDownloading] = "Завантаження оновлення: {0}%",
        [Text.UpdateFailed] = "Не вдалося оновити: {0}",
        [Text.UpdatesOff] = "Оновлення не перевіряються",
        [Text.VersionUnknown] = "невідома",
        [Text.OpenGalvabex] = "Відкрити Galvabex",
        [Text.QuitGalvabex] = "Вийти з Galvabex",

        // Viewer
        [Text.ViewerPrevious] = "Попереднє",
        [Text.ViewerPreviousWithKey] = "Попереднє (стрілка ліворуч)",
        [Text.ViewerNext] = "Наступне",
        [Text.ViewerNextWithKey] = "Наступне (стрілка праворуч)",
        [Text.ViewerCloseWithKey] = "Закрити (Esc)",

        // Settings page
        [Text.SettingsStartupSection] = "Запуск і вікно",
        [Text.LaunchAtStartup] = "Запускати разом із Windows",
        [Text.StartMinimised] = "Запускати згорнутим у трей",
        [Text.CloseToTray] = "Згортати в трей під час закриття",
        [Text.SettingsVideoSection] = "Відео",
        [Text.VideoAutoplay] = "Автоматично відтворювати відео",
        [Text.VideoLoop] = "Повторювати відео",
        [Text.CheckForUpdates] = "Перевіряти оновлення",
        [Text.SettingsStorageSection] = "Сховище",
        [Text.CacheSize] =
            "Кеш Telegram: {0}. Це повнорозмірні фото й відео, завантажені для перегляду; "
            + "копії у вашій теці не зачіпаються.",
        [Text.CacheUnknown] = "Кеш Telegram: немає підключення",
        [Text.ClearCache] = "Очистити кеш",

        // Image menu and its notifications
        [Text.MenuCopyImage] = "Копіювати",
        [Text.SavingAs] = "Збереження…",
        [Text.CopiedToClipboard] = "Скопійовано в буфер обміну",
        [Text.CouldNotCopy] = "Не вдалося скопіювати",
        [Text.CopiedToFolderOne] = "До теки скопійовано {0} файл",
        [Text.CopiedToFolderFew] = "До теки скопійовано {0} файли",
        [Text.CopiedToFolderMany] = "До теки скопійовано {0} файлів",
        [Text.CopiedToFolderPartly] = "До теки скопійовано {0} з {1}",
        [Text.SaveAsFailed] = "Не вдалося зберегти файл",
        [Text.ToastOpenFolder] = "Відкрити теку",
        [Text.ToastShowInFolder] = "Показати в теці",
        [Text.ToastDetails] = "Докладніше",
        [Text.SettingsAccountSection] = "Акаунт",
        [Text.DeleteNothingLeft] =
            "Видаляти нічого: цих файлів немає в теці, а видалити їх із каналу зараз не можна.",
        [Text.ViewerPhotoOfMany] = "Фотографія {0} з {1}",
        [Text.ViewerVideoOfMany] = "Відео {0} з {1}",
        [Text.ViewerFileOfMany] = "Файл {0} з {1}",
        [Text.ViewerTakenAt] = "{0} о {1}",
        [Text.ViewerMore] = "Ще",
        [Text.ConnectingToTelegram] = "Підключення до Telegram",
        [Text.CouldNotFetchFullSize] = "Не вдалося завантажити файл у повному розмірі",
        [Text.ViewerPlay] = "Відтворити",
        [Text.ViewerPlayWithKey] = "Відтворити (пробіл)",
        [Text.ViewerPause] = "Пауза",
        [Text.ViewerPauseWithKey] = "Пауза (пробіл)",
        [Text.ViewerMute] = "Вимкнути звук",
        [Text.ViewerUnmute] = "Увімкнути звук",
        [Text.ViewerVolume] = "Гучність",
        [Text.ViewerPosition] = "Позиція",
        [Text.ViewerFullScreen] = "На весь екран",
        [Text.ViewerFullScreenWithKey] = "На весь екран (F)",
        [Text.ViewerLeaveFullScreen] = "Вийти з повноекранного режиму",
        [Text.ViewerLeaveFullScreenWithKey] = "Вийти з повноекранного режиму (Esc)",
        [Text.VideoFileMissing] =
            "Файл цього відео більше не зберігається на цьому диску. Відкрийте його ще раз, "
            + "щоб завантажити з каналу.",
        [Text.VideoAccessDenied] =
            "Windows не дозволив Galvabex прочитати файл цього відео.",
        [Text.VideoUnsupportedContainer] =
            "Windows не може відтворити цей файл: формат не розпізнано.",
        [Text.VideoMissingCodec] =
            "У Windows немає декодера для цього відео. Для записів у HEVC (H.265) потрібні "
            + "HEVC Video Extensions з Microsoft Store. Файл не пошкоджено, бракує лише "
            + "кодека.",
        [Text.VideoNetworkError] =
            "Не вдалося завантажити це відео з Telegram. Перевірте з'єднання з інтернетом.",
        [Text.VideoAborted] = "Відтворення зупинено.",
        [Text.VideoDecodingError] = "Windows не зміг декодувати це відео.",
        [Text.VideoWouldNotPlay] = "Це відео не відтворилося.",
        [Text.VideoWithCode] = "{0} ({1})",
        [Text.Today] = "Сьогодні",
        [Text.Yesterday] = "Вчора",

        // Sign-in
        [Text.IntroWelcome] =
            "Ваші фотографії зберігаються у вашому каналі Telegram, а копії лежать у "
            + "вашій власній теці на комп'ютері.",
        [Text.IntroSignIn] = "Увійти в Telegram",
        [Text.Back] = "Назад",
        [Text.TryAgain] = "Спробувати ще раз",
        [Text.TelegramNotStartedYet] =
            "Galvabex ще підключається до Telegram. Зачекайте трохи та спробуйте ще раз.",
        [Text.SigningOut] = "Виходимо з акаунта…",
        [Text.SignedInFullStop] = "Вхід виконано.",
        [Text.ConnectingEllipsis] = "Підключення…",
        [Text.QrHeading] = "Скануйте з Telegram на телефоні",
        [Text.QrStepOpenTelegram] = "Відкрийте Telegram на телефоні",
        [Text.QrStepGoToDevices] = "Перейдіть у Налаштування › Пристрої › Підключити пристрій",
        [Text.QrStepScan] = "Наведіть камеру телефону на цей QR-код",
        [Text.QrUsePhoneNumber] = "Увійти за номером телефону",
        [Text.PhoneCountry] = "Країна",
        [Text.PhoneNumberPlaceholder] = "Номер телефону",
        [Text.PhoneTitle] = "Ваш номер телефону",
        [Text.PhoneDescription] = "Будь ласка, підтвердьте код країни\nта введіть свій номер телефону.",
        [Text.ButtonNext] = "Далі",
        [Text.QuickLoginWithQr] = "Швидкий вхід за QR-кодом",
        [Text.EnterYourPhoneNumber] = "Введіть свій номер телефону разом із кодом країни.",
        [Text.EnterTheCode] = "Введіть код",
        [Text.TypeTheCodeTelegramSent] = "Введіть код, який надіслав Telegram.",
        [Text.CodePlaceholder] = "Код",
        [Text.CodePlaceholderWord] = "Слово з SMS",
        [Text.CodePlaceholderPhrase] = "Фраза з SMS",
        [Text.DeliveryTelegramApp] =
            "Код надіслано через Telegram на ваші інші пристрої, якщо такі підключені.",
        [Text.DeliverySms] = "Ми надіслали код активації на ваш телефон. Будь ласка, введіть його нижче.",
        [Text.DeliveryCall] = "Telegram телефонує вам. Код: останні цифри номера, з якого дзвонять.",
        [Text.DeliveryFragment] = "Код надіслано через Fragment.",
        [Text.DeliveryOther] = "Telegram надіслав вам код.",
        [Text.DeliveryWord] = "Telegram надіслав на ваш телефон одне слово в SMS. Введіть це слово повністю нижче.",
        [Text.DeliveryPhrase] = "Telegram надіслав на ваш телефон фразу в SMS. Введіть її повністю нижче.",
        [Text.BeginsWith] = "{0} Починається з «{1}».",
        [Text.WaitBeforeResend] = "Запросити новий код можна через {0}",
        [Text.ResendBySms] = "Надіслати код через SMS",
        [Text.ResendByCall] = "Зателефонуйте мені",
        [Text.ResendAgain] = "Надіслати код ще раз",
        [Text.NoResend] =
            "Telegram не має іншого способу надіслати цей код. Почніть спочатку, щоб "
            + "спробувати інший номер.",
        [Text.PasswordTitle] = "Перевірка хмарного пароля",
        [Text.PasswordPrompt] = "Будь ласка, введіть свій хмарний пароль.",
        [Text.PasswordPlaceholder] = "Пароль",
        [Text.RecoveryCodePlaceholder] = "Код відновлення",
        [Text.PasswordHint] = "Підказка: {0}",
        [Text.ForgotPassword] = "Забули пароль?",
        [Text.UnableToAccessEmail] = "Немає доступу до пошти?",
        [Text.NoEmailAccess] =
            "Без цієї адреси пошти змінити цей пароль можна лише в Telegram на пристрої, де "
            + "ви ще не вийшли з акаунта.",
        [Text.NoRecoveryEmail] =
            "Немає пошти для відновлення. Змініть пароль у Telegram на пристрої, де ви ще "
            + "в акаунті.",
        [Text.RecoveryPromptWithAddress] =
            "Введіть код із листа, надісланого на\n{0}",
        [Text.RecoveryPrompt] = "Введіть код, який Telegram надіслав на вашу адресу для відновлення.",
        [Text.TypeTheCodeTelegramEmailed] = "Введіть код, який Telegram надіслав вам поштою.",
        [Text.RegisterTitle] = "Ваші дані",
        [Text.RegisterDescription] = "Будь ласка, введіть своє ім'я.",
        [Text.FirstNamePlaceholder] = "Ім'я",
        [Text.LastNamePlaceholder] = "Прізвище",
        [Text.SignUp] = "Зареєструватися",
        [Text.TermsAcceptance] =
            "Створення акаунта означає прийняття цих умов. Окремого кроку погодження в Telegram немає.",
        [Text.NoTerms] =
            "Telegram не надіслав своїх умов використання разом із цією реєстрацією. "
            + "Створення акаунта все одно означає згоду з ними.",
        [Text.FirstNameRequired] = "Telegram вимагає ім'я для акаунта.",
        [Text.AddLoginEmail] = "Додати пошту для входу",
        [Text.EmailAddressPrompt] =
            "Перш ніж надіслати код, Telegram хоче мати на цьому акаунті адресу пошти.",
        [Text.EmailAddressPlaceholder] = "Адреса пошти",
        [Text.TypeEmailAddress] = "Введіть адресу пошти, з якою будете входити.",
        [Text.EmailCodePromptWithAddress] = "Telegram надіслав код на\n{0}",
        [Text.EmailCodePrompt] =
            "Telegram надіслав код на адресу пошти для входу, вказану в цьому акаунті.",

        // Errors
        [Text.FloodWait] = "Telegram обмежує цей номер. Спробуйте ще раз через {0}.",
        [Text.DurationSecondsOne] = "{0} секунду",
        [Text.DurationSecondsFew] = "{0} секунди",
        [Text.DurationSecondsMany] = "{0} секунд",
        [Text.DurationMinutesOne] = "{0} хвилину",
        [Text.DurationMinutesFew] = "{0} хвилини",
        [Text.DurationMinutesMany] = "{0} хвилин",
        [Text.DurationHoursOne] = "{0} годину",
        [Text.DurationHoursFew] = "{0} години",
        [Text.DurationHoursMany] = "{0} годин",
        [Text.SomethingWentWrong] = "Щось пішло не так. Спробуйте ще раз.",
        [Text.TelegramRefused] = "Telegram відхилив запит: {0}",
        [Text.ErrorPhoneNumberInvalid] = "Telegram не розпізнає цей номер. Перевірте код країни та цифри.",
        [Text.ErrorPhoneNumberBanned] = "Цей номер заблоковано в Telegram. Скасувати це може лише підтримка Telegram.",
        [Text.ErrorPhoneNumberFlood] = "Забагато входів із цього номера сьогодні. Спробуйте завтра.",
        [Text.ErrorPhoneNumberOccupied] = "Цей номер уже належить акаунту Telegram. Увійдіть у нього, а не реєструйтеся.",
        [Text.ErrorPhoneCodeInvalid] = "Код неправильний. Перевірте його та введіть ще раз.",
        [Text.ErrorPhoneCodeExpired] = "Термін дії коду минув. Запросіть новий.",
        [Text.ErrorPasswordWrong] = "Пароль неправильний.",
        [Text.ErrorPasswordRecoveryNotAvailable] =
            "До цього акаунта не прив'язано пошту для відновлення, тож скинути пароль "
            + "звідси не вийде. Скористайтеся Telegram на пристрої, де ви ще в акаунті.",
        [Text.ErrorPasswordRecoveryExpired] = "Термін дії коду відновлення минув. Запросіть новий.",
        [Text.ErrorSignInExpired] = "Термін цієї спроби входу минув. Почніть спочатку.",
        [Text.ErrorEmailAddressInvalid] = "Telegram не приймає цю адресу пошти.",
        [Text.ErrorEmailNotAllowed] = "Telegram не прийме цю адресу пошти для цього акаунта.",
        [Text.ErrorFirstNameInvalid] = "Telegram не приймає це ім'я.",
        [Text.ErrorLastNameInvalid] = "Telegram не приймає це прізвище.",
        [Text.ErrorAuthRestart] = "Telegram попросив почати вхід спочатку. Введіть свій номер ще раз.",
        [Text.ErrorChatNotFound] =
            "Цього каналу для зберігання немає в цьому акаунті. Шукаємо той, що є.",
        [Text.ErrorUnexpectedState] = "Під час входу сталася помилка. Почніть спочатку.",
    }.ToFrozenDictionary();
}
