/*
 * Holds the launcher's UI texts as pairs of Russian and English strings. Each static property
 * builds a new pair on every read, and CommonTools.GetLangWordText turns a pair into the text for
 * the chosen language.
 */
namespace UpdaterApp.Enums
{
    /// <summary>
    /// Immutable pair of a Russian and an English text for one piece of UI wording.
    /// </summary>
    public class LangWord
    {
        /// <summary>
        /// Expression-bodied, so every access constructs a fresh object. Two reads of Welcome are
        /// equal in content but are different references.
        /// </summary>
        public static LangWord Welcome => new LangWord("Текущая папка с игрой: ", "Current folder with game: ");
        public static LangWord WelcomeInfoLabel => new LangWord("Для начала работы нажмите \"Начать\" или \"Полная проверка\"", "Welcome! Press \"Start Game\" or \"Full Check\" button!");
        public static LangWord StartBtn => new LangWord("Начать", "Start Game");
        public static LangWord CheckBtn => new LangWord("Полная проверка", "Full Check");
        public static LangWord UpdateAndStartRadioBtn => new LangWord("Обновление и запуск игры", "Check And Start");
        public static LangWord SettingsRadioBtn => new LangWord("Настройки Лаунчера", "Settings");
        /// <summary>
        /// Progress and result messages appear both during file checks and before the game starts.
        /// </summary>
        public static LangWord CheckStartedWait => new LangWord("Идет проверка файлов, ожидайте...", "Files check is in progress, please wait......");
        public static LangWord CheckCompleted => new LangWord("Проверка файлов успешно завершена!", "Files check completed successfully!");
        public static LangWord RequestStartGame => new LangWord("Запустить игру?", "Start the game?");
        public static LangWord OnError => new LangWord("Произошла ошибка в работе программы. Пожалуйста, передайте ее подробности в поддержку", "An error has occurred in the program's operation. Please pass the details to support.");
        public static LangWord AsyncDownloadFileCount => new LangWord("Кол-во файлов одновременной загрузки", "The number of files that can be downloaded simultaneously");
        public static LangWord AsyncUnpackFileCount => new LangWord("Кол-во файлов одновременной распаковки", "The number of files that can be unpacked simultaneously");
        public static LangWord AsyncCheckFileCount => new LangWord("Кол-во файлов одновременной проверки", "The number of files that can be checked simultaneously");

        public static LangWord RegisterSiteRadioBtn => new LangWord("Регистрация аккаунта (сайт)", "Create account (site)");
        public static LangWord DiscordSiteRadioBtn => new LangWord("Присоединитесь к DISCORD", "Join us DISCORD");
        public static LangWord VkRadioBtn => new LangWord("Присоединитесь к VK", "Join us VK");

        public static LangWord GameCheckCompleted => new LangWord("Проверка перед запуском завершена!", "Check for game completed!");
        /// <summary>
        /// Unit suffixes for sizes and transfer speeds, from megabytes down to bytes per second.
        /// </summary>
        public static LangWord MegaBytes => new LangWord("МБ", "MB");
        public static LangWord MegaBytesSec => new LangWord("МБ/сек", "MB/s");
        public static LangWord KiloBytesSec => new LangWord("КБ/сек", "KB/s");
        public static LangWord BytesSec => new LangWord("Б/сек", "B/s");

        /// <summary>
        /// Prefix placed before the downloaded amount.
        /// </summary>
        public static LangWord CurrentDownloaded => new LangWord("Скачано: ", "Downloaded: ");

        /// <summary>
        /// The Russian text comes first and the English second. Swapping the arguments would show
        /// each language's text to the other language's users.
        /// </summary>
        public LangWord(string ruName, string enName)
        {
            this.RuName = ruName;
            this.EnName = enName;
        }

        /// <summary>
        /// Get-only, assigned once in the constructor, so a LangWord never changes after creation.
        /// </summary>
        public string RuName { get; }
        public string EnName { get; }
    }
}
