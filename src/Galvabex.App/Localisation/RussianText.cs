/*
 * Supplies the Russian text for each key in the Text enumeration, as one read-only lookup table
 * that is built the first time the class is used. The entries are filled into an ordinary
 * Dictionary and then copied into a FrozenDictionary, which cannot be changed afterwards and is
 * tuned for fast reads. Many values carry composite format items such as {0}, {1} and {2}, so the
 * caller has to supply arguments in that order; for example, ChannelCandidate expects a name and
 * then two counts. Messages whose wording depends on a number come in three separate keys, and the
 * table never chooses among them.
 */
using System.Collections.Frozen;
using System.Collections.Generic;

namespace Galvabex.App.Localisation;

/// <summary>
/// The Russian catalogue.
///
/// Grammar that differs by number is spelled out per case (…One, …Few,
/// …Many).
/// </summary>
internal static class RussianText
{
    /// <summary>
    /// Indexer assignments in the initializer mean that a repeated key would replace the earlier
    /// value instead of throwing, and a key left out makes the FrozenDictionary indexer throw
    /// KeyNotFoundException, while TryGetValue returns false. The …One, …Few and …Many keys follow
    /// Russian plural agreement: 1 and 21 use One ("Выбран 21 файл"), 3 and 24 use Few ("Выбрано 3
    /// файла"), and 5, 11 and 12 use Many ("Выбрано 11 файлов"). Some sets repeat the same text for
    /// two forms, such as DeleteLastCopyFew and DeleteLastCopyMany, because the phrasing there
    /// happens not to change.
    /// </summary>
    public static FrozenDictionary<Text, string> Table { get; } = new Dictionary<Text, string>
    {
        [Text.NoLibraryYet] = "Библиотеки пока нет",
        [Text.LibraryWillNotOpen] =
            "Galvabex не может открыть свою библиотеку.\n\n{0}\n\n" +
            "{1}\n\n" +
            "Закройте другие копии Galvabex и запустите его заново. " +
            "Ничего не потеряно: ваши фотографии лежат в канале, а всё, " +
            "что уже скопировано, осталось в вашей папке.",

        [Text.LibraryOpenFailureUnknown] = "Файл не удалось открыть.",
        [Text.LibraryCouldNotBeMoved] = "Библиотеку не удалось перенести в {0}. {1}",
        [Text.LibraryCheckpointFailed] =
            "Не удалось открыть {0}, поэтому ничего не перенесено. " +
            "Ваша библиотека осталась на прежнем месте.",

        // Pane strings
        [Text.MainMenu] = "Главное меню",
        [Text.PaneGallery] = "Галерея",
        [Text.PaneMirrorFolder] = "Синхронизация",
        [Text.PaneSettings] = "Настройки",
        [Text.PaneAccount] = "Мой аккаунт",
        [Text.AccountInCloud] = "В облаке",
        [Text.AccountOnComputer] = "На этом компьютере",
        [Text.AccountTotal] = "Всего",
        [Text.AccountPhotos] = "Фото",
        [Text.AccountVideos] = "Видео",
        [Text.AccountDisk] = "Диск {0}",
        [Text.AccountInFolder] = "Копии в папке",
        [Text.AccountNoFolder] = "Папка для копий ещё не выбрана.",
        [Text.AccountTelegramSection] = "Telegram",
        [Text.AccountPremium] = "Telegram Premium",
        [Text.AccountPremiumOn] = "Подключён",
        [Text.AccountPremiumOff] = "Не подключён",
        [Text.AccountPremiumFast] = "Файлы скачиваются на полной скорости.",
        [Text.AccountPremiumSlow] = "С Telegram Premium файлы скачиваются быстрее.",
        [Text.PaneDownloads] = "Загрузки",
        [Text.DownloadsNothingYet] = "Пока ничего не загружалось.",
        [Text.DownloadsProgress] = "Загружено {0} из {1}",
        [Text.DownloadsAllDone] = "Загрузка завершена",
        [Text.DownloadsSomeLeft] = "Не загружено: {0}. Galvabex попробует ещё раз при следующей синхронизации.",
        [Text.TransferFetching] = "Загружается",
        [Text.TransferDone] = "В папке",
        [Text.TransferSkipped] = "Недоступно",
        [Text.TransferFailed] = "Не загружено",
        [Text.TransferStopped] = "Прервано",
        [Text.TransferBytesOf] = "{0} из {1}",
        [Text.DownloadsPausedAt] = "На паузе: {0} из {1}",
        [Text.DownloadsStoppedAt] = "Прервано на {0} из {1}",
        [Text.DownloadsPause] = "Пауза",
        [Text.DownloadsResume] = "Продолжить",
        [Text.DownloadsStop] = "Прервать",
        [Text.SizeBytes] = "{0} Б",
        [Text.SizeKilobytes] = "{0} КБ",
        [Text.SizeMegabytes] = "{0} МБ",
        [Text.SizeGigabytes] = "{0} ГБ",
        [Text.TilesSmall] = "Мелкие плитки",
        [Text.TilesMedium] = "Средние плитки",
        [Text.TilesLarge] = "Крупные плитки",
        [Text.SelectionCountOne] = "Выбран {0} файл",
        [Text.SelectionCountFew] = "Выбрано {0} файла",
        [Text.SelectionCountMany] = "Выбрано {0} файлов",
        [Text.SelectionClear] = "Снять выделение",
        [Text.SelectionClearWithKey] = "Снять выделение (Esc)",
        [Text.SelectionDeselect] = "Убрать из выделения",
        [Text.SelectionSelectDay] = "Выбрать весь день",
        [Text.SelectionClearDay] = "Снять выделение с этого дня",

        // Gallery tile menu
        [Text.MenuOpen] = "Открыть",
        [Text.MenuCopyToFolder] = "Скопировать в папку",
        [Text.MenuDelete] = "Удалить…",
        [Text.MenuSaveACopy] = "Сохранить как…",
        [Text.MenuShowInExplorer] = "Показать в Проводнике",
        [Text.MenuSelect] = "Выбрать",

        // Bulk actions
        [Text.CopyingToFolderOne] = "Копируем {0} файл в вашу папку",
        [Text.CopyingToFolderFew] = "Копируем {0} файла в вашу папку",
        [Text.CopyingToFolderMany] = "Копируем {0} файлов в вашу папку",
        [Text.SavingCopies] = "Сохраняем {0} из {1}",
        [Text.SavedCopiesOne] = "Сохранён {0} файл",
        [Text.SavedCopiesFew] = "Сохранено {0} файла",
        [Text.SavedCopiesMany] = "Сохранено {0} файлов",
        [Text.SaveCopyPartly] = "Сохранено {0} из {1}. Остальные сохранить не удалось.",
        [Text.SaveCopyNoneSaved] = "В эту папку не удалось сохранить ничего.",
        [Text.MirrorFileMissing] = "Этого файла больше нет в вашей папке.",
        [Text.DeleteWhereTitleOne] = "Откуда удалить {0} файл?",
        [Text.DeleteWhereTitleFew] = "Откуда удалить {0} файла?",
        [Text.DeleteWhereTitleMany] = "Откуда удалить {0} файлов?",
        [Text.DeleteScopeDevice] = "С этого компьютера",
        [Text.DeleteScopeDeviceDetail] = "Файлы будут перемещены в корзину. В канале всё останется.",
        [Text.DeleteScopeCloud] = "Из канала",
        [Text.DeleteScopeCloudDetail] = "Копии в папке на этом компьютере останутся.",
        [Text.DeleteScopeEverywhere] = "Отовсюду",
        [Text.DeleteScopeEverywhereDetail] = "Из канала навсегда, а файлы из папки уйдут в корзину.",
        [Text.DeleteLastCopyOne] = "{0} из них пропадёт навсегда: другой копии нет.",
        [Text.DeleteLastCopyFew] = "{0} из них пропадут навсегда: другой копии нет.",
        [Text.DeleteLastCopyMany] = "{0} из них пропадут навсегда: другой копии нет.",
        [Text.DeleteOnlyCopy] = "Другой копии нет: файл пропадёт навсегда.",
        [Text.DeletingFromChannel] = "Удаляем из канала: {0} из {1}",
        [Text.RemovingFromFolder] = "Убираем из папки: {0} из {1}",
        [Text.DeletedFromChannelOne] = "Из канала удалён {0} файл",
        [Text.DeletedFromChannelFew] = "Из канала удалено {0} файла",
        [Text.DeletedFromChannelMany] = "Из канала удалено {0} файлов",
        [Text.DeleteFromChannelPartly] =
            "Удалено {0} из {1}. Остальные Telegram удалить не дал, " +
            "поэтому они остались в канале.",
        [Text.DeleteFromChannelNotAllowed] = "Этот аккаунт не может удалять сообщения в этом канале.",
        [Text.RemovedFromFolderOne] = "Из папки убран {0} файл",
        [Text.RemovedFromFolderFew] = "Из папки убрано {0} файла",
        [Text.RemovedFromFolderMany] = "Из папки убрано {0} файлов",
        [Text.RemoveFromFolderPartly] = "Убрано {0} из {1}. Остальные не удалось переместить в корзину.",
        [Text.RemoveFromFolderNone] = "Не удалось переместить файлы в корзину.",

        // Channel chooser and account cards
        [Text.WhichChannelTitle] = "В каком канале ваши фотографии?",
        [Text.UseThisOne] = "Выбрать этот",
        [Text.NotNow] = "Не сейчас",
        [Text.ChannelCandidate] = "{0} (сообщений Galvabex: {1} из {2})",
        [Text.ChannelCandidateOwned] = "{0} (сообщений Galvabex: {1} из {2}; канал создали вы)",
        [Text.LogOutTitle] = "Выйти из аккаунта в Galvabex?",
        [Text.LogOutBody] =
            "Ваши фотографии останутся в канале, а скопированные файлы " +
            "сохранятся в вашей папке. Чтобы снова увидеть их здесь, " +
            "нужно будет войти заново.",
        [Text.LogOut] = "Выйти из аккаунта",
        [Text.Cancel] = "Отмена",
        [Text.StillSignedInTitle] = "Не удалось выйти",

        [Text.Close] = "Закрыть",

        // Appearance
        [Text.ThemeLabel] = "Тема",
        [Text.LanguageLabel] = "Язык",
        [Text.ThemeNight] = "Ночная",
        [Text.ThemeDay] = "Дневная",
        [Text.ThemeMatchWindows] = "Как в Windows",

        // Language names appear only in their own language.
        [Text.ChooserSelected] = "Выбрано",
        [Text.LanguageEnglish] = "English",
        [Text.LanguageRussian] = "Русский",
        [Text.LanguageUkrainian] = "Українська",

        // Settings strings
        [Text.ChooseAChannel] = "Выбрать канал",
        [Text.NoStorageChannelChosen] = "Канал для хранения не выбран",
        [Text.ReadingChannelNumbered] = "Канал для хранения: {0}",
        [Text.SettingsVersionLine] = "Galvabex {0} · {1}",
        [Text.MenuVersion] = "Версия {0}",
        [Text.MenuVersionAndStatus] = "Версия {0} · {1}",
        [Text.NightMode] = "Ночной режим",
        [Text.SignedIn] = "Вход выполнен",
        [Text.SignedInNoName] = "Вход выполнен. Telegram пока не сообщил, что это за аккаунт.",
        [Text.SignedInAs] = "Вы вошли как {0}",
        [Text.NotSignedIn] = "Вход не выполнен",
        [Text.NoFolderChosenYet] = "Папка ещё не выбрана",
        [Text.ChooseAFolder] = "Выбрать папку",
        [Text.CopyTheLibraryIntoIt] = "Скопировать библиотеку",
        [Text.MirrorInsideCloudWarning] =
            "Эта папка находится внутри {0}: всё, что сюда скопируется, " +
            "попадёт и в это облако. Если вы этого не хотите, выберите другую папку.",
        [Text.ACloudFolder] = "облачной папки",
        [Text.MirrorInsideCloudStatus] = "Эта папка находится внутри {0}",
        [Text.MirrorCounts] = "Скопировано: {0}, осталось: {1}, удалено вами: {2}",
        [Text.MirrorReady] = "Готово к копированию",
        [Text.MirrorStopped] = "Остановлено",
        [Text.MirrorIndexWillNotOpen] =
            "Не удалось открыть данные синхронизации, поэтому копирование невозможно. " +
            "Попробуйте перезапустить Galvabex.",
        [Text.MirrorHasNoIndex] =
            "Данные синхронизации не найдены, поэтому копирование невозможно. " +
            "Попробуйте перезапустить Galvabex.",
        [Text.MirrorScanIncomplete] = "Папку не удалось прочитать до конца; ничего не изменено",
        [Text.MirrorDeclineBrake] = "В папке не хватает файлов: {0}. Их можно скачать заново.",
        [Text.MirrorNotEnoughRoom] = "На этом диске недостаточно места",
        [Text.MirrorProgress] = "Скопировано: {0}, осталось: {1}",
        [Text.MirrorUpToDate] = "Папка актуальна. Файлов: {0}.",
        [Text.MirrorFailed] = "Копирование остановилось из-за ошибки: {0}",
        [Text.MirrorRefetchMissing] = "Скачать недостающие заново",
        [Text.AutoSync] = "Автоматическая синхронизация",
        [Text.AutoSyncDetail] = "Копировать файлы из канала в папку автоматически",
        [Text.SettingsAboutSection] = "О приложении",
        [Text.WebsiteLabel] = "Сайт:",
        [Text.LookingForStorageChannel] = "Поиск канала для хранения",
        [Text.LookingThroughChats] = "Просмотр ваших чатов",
        [Text.ChatsSoFar] = "Просмотр ваших чатов: уже {0}",
        [Text.ChatsOfTotal] = "Просмотр ваших чатов: {0} из {1}",
        [Text.ChatsSoFarChannelsOne] = "Просмотр ваших чатов: уже {0}, найден {1} канал",
        [Text.ChatsSoFarChannelsFew] = "Просмотр ваших чатов: уже {0}, найдено {1} канала",
        [Text.ChatsSoFarChannelsMany] = "Просмотр ваших чатов: уже {0}, найдено {1} каналов",
        [Text.ChatsOfTotalChannelsOne] = "Просмотр ваших чатов: {0} из {1}, найден {2} канал",
        [Text.ChatsOfTotalChannelsFew] = "Просмотр ваших чатов: {0} из {1}, найдено {2} канала",
        [Text.ChatsOfTotalChannelsMany] = "Просмотр ваших чатов: {0} из {1}, найдено {2} каналов",
        [Text.NoStorageChannelInAccount] =
            "В этом аккаунте нет канала для хранения. Сначала сделайте резервную " +
            "копию через Galvabex на телефоне.",
        [Text.ChooseWhichChannel] = "Выберите канал, в котором лежат ваши фотографии",
        [Text.WaitingForChannelChoice] = "Канал пока не выбран. Выбрать его можно в настройках.",
        [Text.ReadingChannel] = "Чтение канала",
        [Text.ReadingChannelMessagesOne] = "Чтение канала: прочитано {0} сообщение",
        [Text.ReadingChannelMessagesFew] = "Чтение канала: прочитано {0} сообщения",
        [Text.ReadingChannelMessagesMany] = "Чтение канала: прочитано {0} сообщений",
        [Text.ChannelReadInterrupted] = "Канал не удалось прочитать до конца. Galvabex попробует ещё раз.",
        [Text.ChannelCatchingUp] = "Telegram ещё обновляет канал, галерея пока не обновлена",
        [Text.LibraryUpToDate] = "Всё актуально",
        [Text.ChannelDeletionBrake] = "Из канала пропало файлов: {0}. На всякий случай галерея не изменена.",
        [Text.ChannelReadCounts] = "Новых: {0}, уже в галерее: {1}",
        [Text.Connecting] = "Подключение",
        [Text.TelegramNotRunning] =
            "Нет подключения к Telegram. Подождите немного и попробуйте ещё раз.",
        [Text.AccountNotNamed] =
            "Telegram не сообщил, что это за аккаунт, поэтому ничего не прочитано. " +
            "Проверьте соединение и запустите Galvabex заново.",
        [Text.NotConnectedToTelegram] = "Нет соединения с Telegram",
        [Text.RunningFromBuildDirectory] = "Запущено из папки сборки, поэтому обновления не применяются",
        [Text.UpdateUpToDate] = "Обновлений нет",
        [Text.UpdateAvailable] = "Доступна версия {0}",
        [Text.UpdateFeedUnreachable] = "Не удалось проверить обновления: {0}",
        [Text.UpdateNow] = "Обновить",
        [Text.UpdateDownloading] = "Загрузка обновления: {0}%",
        [Text.UpdateFailed] = "Не удалось обновить: {0}",
        [Text.UpdatesOff] = "Обновления не проверяются",
        [Text.VersionUnknown] = "неизвестна",

        // Tray menu
        [Text.OpenGalvabex] = "Открыть Galvabex",
        [Text.QuitGalvabex] = "Выйти из Galvabex",

        // Viewer strings
        [Text.ViewerPrevious] = "Предыдущее",
        [Text.ViewerPreviousWithKey] = "Предыдущее (стрелка влево)",
        [Text.ViewerNext] = "Следующее",
        [Text.ViewerNextWithKey] = "Следующее (стрелка вправо)",
        [Text.ViewerCloseWithKey] = "Закрыть (Esc)",

        // Startup and window settings
        [Text.SettingsStartupSection] = "Запуск и окно",
        [Text.LaunchAtStartup] = "Запускать вместе с Windows",
        [Text.StartMinimised] = "Запускать свёрнутым в трей",
        [Text.CloseToTray] = "Сворачивать в трей при закрытии",

        // Video playback settings
        [Text.SettingsVideoSection] = "Видео",
        [Text.VideoAutoplay] = "Автоматически воспроизводить видео",
        [Text.VideoLoop] = "Повторять видео",
        [Text.CheckForUpdates] = "Проверять обновления",

        // Storage settings and viewer
        [Text.SettingsStorageSection] = "Хранилище",
        [Text.CacheSize] =
            "Кэш Telegram: {0}. Это полноразмерные фото и видео, скачанные для " +
            "просмотра; копии в вашей папке не затрагиваются.",
        [Text.CacheUnknown] = "Кэш Telegram: нет подключения",
        [Text.ClearCache] = "Очистить кэш",
        [Text.MenuCopyImage] = "Скопировать",
        [Text.SavingAs] = "Сохранение…",
        [Text.CopiedToClipboard] = "Скопировано в буфер обмена",
        [Text.CouldNotCopy] = "Не удалось скопировать",
        [Text.CopiedToFolderOne] = "В папку скопирован {0} файл",
        [Text.CopiedToFolderFew] = "В папку скопировано {0} файла",
        [Text.CopiedToFolderMany] = "В папку скопировано {0} файлов",
        [Text.CopiedToFolderPartly] = "В папку скопировано {0} из {1}",
        [Text.SaveAsFailed] = "Не удалось сохранить файл",
        [Text.ToastOpenFolder] = "Открыть папку",
        [Text.ToastShowInFolder] = "Показать в папке",
        [Text.ToastDetails] = "Подробнее",
        [Text.SettingsAccountSection] = "Аккаунт",
        [Text.DeleteNothingLeft] =
            "Удалить нечего: этих файлов нет в папке, а удалить их из канала " +
            "сейчас нельзя.",

        // The file opened in the viewer, "3 of 12".
        [Text.ViewerPhotoOfMany] = "Фотография {0} из {1}",
        [Text.ViewerVideoOfMany] = "Видео {0} из {1}",
        [Text.ViewerFileOfMany] = "Файл {0} из {1}",
        [Text.ViewerTakenAt] = "{0} в {1}",
        [Text.ViewerMore] = "Ещё",
        [Text.ConnectingToTelegram] = "Подключение к Telegram",
        [Text.CouldNotFetchFullSize] = "Не удалось загрузить файл в полном размере",

        // Video transport
        [Text.ViewerPlay] = "Воспроизвести",
        [Text.ViewerPlayWithKey] = "Воспроизвести (пробел)",
        [Text.ViewerPause] = "Пауза",
        [Text.ViewerPauseWithKey] = "Пауза (пробел)",
        [Text.ViewerMute] = "Выключить звук",
        [Text.ViewerUnmute] = "Включить звук",
        [Text.ViewerVolume] = "Громкость",
        [Text.ViewerPosition] = "Позиция",
        [Text.ViewerFullScreen] = "Во весь экран",
        [Text.ViewerFullScreenWithKey] = "Во весь экран (F)",
        [Text.ViewerLeaveFullScreen] = "Выйти из полноэкранного режима",
        [Text.ViewerLeaveFullScreenWithKey] = "Выйти из полноэкранного режима (Esc)",

        // Video playback errors
        [Text.VideoFileMissing] =
            "Файла с этим видео больше нет на этом диске. Откройте его ещё раз, чтобы загрузить из канала.",
        [Text.VideoAccessDenied] =
            "Windows не разрешила Galvabex прочитать файл этого видео.",
        [Text.VideoUnsupportedContainer] =
            "Windows не может воспроизвести этот файл: формат не распознан.",
        [Text.VideoMissingCodec] =
            "В Windows нет декодера для этого видео. Для записей в HEVC (H.265) " +
            "нужны «Расширения для видео HEVC» из Microsoft Store. Файл не повреждён, " +
            "не хватает только кодека.",
        [Text.VideoNetworkError] = "Не удалось загрузить это видео из Telegram. Проверьте подключение к интернету.",
        [Text.VideoAborted] = "Воспроизведение остановлено.",
        [Text.VideoDecodingError] = "Windows не смогла декодировать это видео.",
        [Text.VideoWouldNotPlay] = "Это видео не воспроизводится.",
        [Text.VideoWithCode] = "{0} ({1})",

        [Text.Today] = "Сегодня",
        [Text.Yesterday] = "Вчера",

        // Login page strings
        [Text.IntroWelcome] =
            "Ваши фотографии хранятся в вашем канале Telegram, а копии " +
            "лежат в вашей собственной папке на компьютере.",
        [Text.IntroSignIn] = "Войти в Telegram",
        [Text.Back] = "Назад",
        [Text.TryAgain] = "Повторить попытку",
        [Text.TelegramNotStartedYet] = "Galvabex ещё подключается к Telegram. Подождите немного и повторите.",
        [Text.SigningOut] = "Выход из аккаунта…",
        [Text.SignedInFullStop] = "Вход выполнен.",
        [Text.ConnectingEllipsis] = "Подключение…",
        [Text.QrHeading] = "Сканируйте в Telegram на телефоне",
        [Text.QrStepOpenTelegram] = "Откройте Telegram на телефоне",
        [Text.QrStepGoToDevices] = "Перейдите в Настройки › Устройства › Подключить устройство",
        [Text.QrStepScan] = "Наведите камеру телефона на этот QR-код",
        [Text.QrUsePhoneNumber] = "Войти по номеру телефона",
        [Text.PhoneCountry] = "Страна",
        [Text.PhoneNumberPlaceholder] = "Номер телефона",
        [Text.PhoneTitle] = "Ваш номер телефона",
        [Text.PhoneDescription] = "Подтвердите код страны\nи введите номер телефона.",
        [Text.ButtonNext] = "Далее",
        [Text.QuickLoginWithQr] = "Быстрый вход по QR-коду",
        [Text.EnterYourPhoneNumber] = "Введите номер телефона вместе с кодом страны.",
        [Text.EnterTheCode] = "Введите код",
        [Text.TypeTheCodeTelegramSent] = "Введите код, который прислал Telegram.",
        [Text.CodePlaceholder] = "Код",
        [Text.CodePlaceholderWord] = "Слово из SMS",
        [Text.CodePlaceholderPhrase] = "Фраза из SMS",
        [Text.DeliveryTelegramApp] =
            "Код отправлен через Telegram на другие ваши устройства, " +
            "если они подключены.",
        [Text.DeliverySms] = "Мы отправили код активации на ваш телефон. Введите его ниже.",
        [Text.DeliveryCall] =
            "Telegram звонит вам. Код: последние цифры номера, с которого идёт вызов.",
        [Text.DeliveryFragment] = "Код отправлен через Fragment.",
        [Text.DeliveryOther] = "Telegram отправил вам код.",
        [Text.DeliveryWord] = "Telegram отправил на ваш телефон одно слово по SMS. Введите слово целиком ниже.",
        [Text.DeliveryPhrase] = "Telegram отправил на ваш телефон фразу по SMS. Введите её полностью ниже.",
        [Text.BeginsWith] = "{0} Начинается с «{1}».",
        [Text.WaitBeforeResend] = "Запросить новый код можно через {0}",
        [Text.ResendBySms] = "Отправить код по SMS",
        [Text.ResendByCall] = "Позвоните мне",
        [Text.ResendAgain] = "Отправить код ещё раз",
        [Text.NoResend] =
            "У Telegram нет другого способа прислать этот код. " +
            "Начните заново, чтобы попробовать другой номер.",
        [Text.PasswordTitle] = "Облачный пароль",
        [Text.PasswordPrompt] = "Введите ваш облачный пароль.",
        [Text.PasswordPlaceholder] = "Пароль",
        [Text.RecoveryCodePlaceholder] = "Код восстановления",
        [Text.PasswordHint] = "Подсказка: {0}",
        [Text.ForgotPassword] = "Забыли пароль?",
        [Text.UnableToAccessEmail] = "Нет доступа к почте?",
        [Text.NoEmailAccess] =
            "Без этого адреса почты пароль можно сменить только в Telegram на устройстве, " +
            "где вы ещё не вышли из аккаунта.",
        [Text.NoRecoveryEmail] =
            "Почта для восстановления не привязана. Смените пароль в Telegram на устройстве, " +
            "где вход ещё выполнен.",
        [Text.RecoveryPromptWithAddress] = "Введите код из письма, отправленного на\n{0}",
        [Text.RecoveryPrompt] = "Введите код, который Telegram отправил на вашу почту для восстановления.",
        [Text.TypeTheCodeTelegramEmailed] = "Введите код, который Telegram прислал на почту.",
        [Text.RegisterTitle] = "Ваши данные",
        [Text.RegisterDescription] = "Введите ваше имя.",
        [Text.FirstNamePlaceholder] = "Имя",
        [Text.LastNamePlaceholder] = "Фамилия",
        [Text.SignUp] = "Зарегистрироваться",
        [Text.TermsAcceptance] =
            "Создавая аккаунт, вы принимаете эти условия. Отдельного шага с " +
            "согласием у Telegram нет.",
        [Text.NoTerms] =
            "Telegram не прислал условия использования при этой регистрации. " +
            "Создавая аккаунт, вы всё равно их принимаете.",
        [Text.FirstNameRequired] = "Для аккаунта Telegram нужно имя.",
        [Text.AddLoginEmail] = "Добавьте почту для входа",
        [Text.EmailAddressPrompt] =
            "Прежде чем отправить код, Telegram просит привязать к аккаунту адрес почты.",
        [Text.EmailAddressPlaceholder] = "Адрес почты",
        [Text.TypeEmailAddress] = "Введите адрес почты для входа.",
        [Text.EmailCodePromptWithAddress] = "Telegram отправил код на\n{0}",
        [Text.EmailCodePrompt] = "Telegram отправил код на адрес почты для входа, привязанный к аккаунту.",

        // Sign-in errors
        [Text.FloodWait] = "Telegram ограничивает этот номер. Повторите через {0}.",
        [Text.DurationSecondsOne] = "{0} секунду",
        [Text.DurationSecondsFew] = "{0} секунды",
        [Text.DurationSecondsMany] = "{0} секунд",
        [Text.DurationMinutesOne] = "{0} минуту",
        [Text.DurationMinutesFew] = "{0} минуты",
        [Text.DurationMinutesMany] = "{0} минут",
        [Text.DurationHoursOne] = "{0} час",
        [Text.DurationHoursFew] = "{0} часа",
        [Text.DurationHoursMany] = "{0} часов",
        [Text.SomethingWentWrong] = "Что-то пошло не так. Попробуйте ещё раз.",
        [Text.TelegramRefused] = "Telegram отклонил запрос: {0}",
        [Text.ErrorPhoneNumberInvalid] = "Telegram не распознал этот номер. Проверьте код страны и цифры.",
        [Text.ErrorPhoneNumberBanned] =
            "Этот номер заблокирован в Telegram. Снять блокировку может только поддержка Telegram.",
        [Text.ErrorPhoneNumberFlood] = "Сегодня с этого номера было слишком много входов. Повторите завтра.",
        [Text.ErrorPhoneNumberOccupied] =
            "Этот номер уже принадлежит аккаунту Telegram. Войдите в него вместо регистрации.",
        [Text.ErrorPhoneCodeInvalid] = "Код неверный. Проверьте его и введите ещё раз.",
        [Text.ErrorPhoneCodeExpired] = "Срок действия кода истёк. Запросите новый.",
        [Text.ErrorPasswordWrong] = "Пароль неверный.",
        [Text.ErrorPasswordRecoveryNotAvailable] =
            "К этому аккаунту не привязана почта для восстановления, поэтому " +
            "сбросить пароль отсюда нельзя. Воспользуйтесь Telegram на устройстве, " +
            "где вход ещё выполнен.",
        [Text.ErrorPasswordRecoveryExpired] = "Срок действия кода восстановления истёк. Запросите новый.",
        [Text.ErrorSignInExpired] = "Срок этой попытки входа истёк. Начните заново.",
        [Text.ErrorEmailAddressInvalid] = "Telegram не принимает этот адрес почты.",
        [Text.ErrorEmailNotAllowed] = "Telegram не примет этот адрес почты для этого аккаунта.",
        [Text.ErrorFirstNameInvalid] = "Telegram не принимает это имя.",
        [Text.ErrorLastNameInvalid] = "Telegram не принимает эту фамилию.",
        [Text.ErrorAuthRestart] = "Telegram попросил начать вход заново. Введите номер ещё раз.",
        [Text.ErrorChatNotFound] = "Этого канала для хранения нет в этом аккаунте. Идёт поиск другого.",
        [Text.ErrorUnexpectedState] = "Во время входа произошла ошибка. Начните заново.",
    }.ToFrozenDictionary();
}
