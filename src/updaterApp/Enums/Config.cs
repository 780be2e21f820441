using System;
using System.Collections.Generic;
using UpdaterApp.Tools;
using UpdaterApp.Tools.UpdaterCheckTools.Structs;

namespace UpdaterApp.Enums
{
    /// <summary>
    /// Process-wide settings. The limits and links are mutable statics, so readers see the latest
    /// value written by the settings page.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Matches a file by the end of its path. The two flags choose whether it is skipped in the
        /// full check, the custom check, or both.
        /// </summary>
        public class IgnoreFile
        {
            public string FileEndWith { get; set; }
            public bool IsIgnoreOnCheckAll { get; set; }
            public bool IsIgnoreOnCustomCheck { get; set; }
            public IgnoreFile(string fileEndWith, bool isIgnoreOnCheckAll, bool isIgnoreOnCustomCheck)
            {
                FileEndWith = fileEndWith;
                IsIgnoreOnCheckAll = isIgnoreOnCheckAll;
                IsIgnoreOnCustomCheck = isIgnoreOnCustomCheck;
            }
        }
        public static readonly Version CurrentApplicationLocalVersion = new Version("5.1.5"); //Текущая версия (с этой версии начинаются проверки)

        #region Download Sources 

        //Важно что бы все ссылки заканчивались на '/'

        public const string DownloadFileUrl = "http://updates.example/game/";              //Ссылка на папку со всеми архивами

        public const string UpdaterDllUrl = "https://updates.example/dll/";                  //Ссылка на папку с dll библиотеками

        #endregion

        #region On Error
        public static string ApiErrorLog = "http://updates.example/api/";                    //Ссылка на отправку лога
        public static string ErrorFilePath = "errors.log";                                        //Путь к файлу ошибок
        #endregion

        #region File List Download Url

        /// <summary>
        /// Both values are constants fixed at compile time, so it does not matter that
        /// FileListFileName is declared below. The result is the game folder URL followed by
        /// "files.lst", which is why folder URLs must end in '/'.
        /// </summary>
        public const string FileListFileUrl = DownloadFileUrl + FileListFileName;                 //Ссылка на файл список загружаемых файлов

        public const string FileListFileName = "files.lst";                                       //Имя файла списка загружаемых файлов
        #endregion

        #region Updater Application Url

        public const string UpdaterCurrentApplicationUrl = "https://updates.example/";           //Ссылка на папку с обновлениями лаунчера

        public const string UpdaterOfCurrentApplicationFileName = "updV.exe";
        #endregion

        #region File List Problem 

        public const string PackedFileExtension = ".bz2";                                         //Расширение загружаемых файлов

        public const string CurrentApplicationServerVersionFileUrl = "http://updates.example/current.ver"; //Ссылка на файл проверки версии лаунчера
        public static readonly List<string> AllDllsList = new List<string>()
        {
            //Dll файлы, используемые в лаунчере. Они выгрузятся в ту же папку, откуда запускается dll, если их там не будет
            UpdaterApp.Enums.Config.DllNames.DotNetZipDll
        };
        private static class DllNames
        {
            internal const string DotNetZipDll = "DotNetZip.dll";
            internal const string HandyControlDll = "HandyControl.dll";
            internal const string DmSkinAduDesignDll = "DMSkin.AduDesign.dll";
            internal const string DmSkinCoreDll = "DMSkin.Core.dll";
            internal const string DmSkinDll = "DMSkin.dll";
        }
        #endregion

        #region File List Check rules 
        public static readonly List<IgnoreFile> AllIgnoreFileList = new List<IgnoreFile>()
        {
            //Файлы, которые стоит игнорировать при проверке
            UpdaterApp.Enums.Config.IgnoreFiles.LogFile
        };
        private class IgnoreFiles
        {
            public static IgnoreFile LogFile = new IgnoreFile(".log", true, true);
        }

        /// <summary>
        /// The list is kept in order. The Ignore* rules return true for files to skip, and all of
        /// the path tests come before the CheckHash entry.
        /// </summary>
        public static readonly List<Predicate<FileInfo>> AllCheckRules = new List<Predicate<FileInfo>>()
        {
            //Правила проверки файлов
            RulesForCheckTool.IgnoreOtherFiles,
            RulesForCheckTool.IgnoreIniFile,
            RulesForCheckTool.IgnoreEnFileForRuUser,
            RulesForCheckTool.IgnoreRuFileForEnUser,
            RulesForCheckTool.CheckHash,
        };
        /// <summary>
        /// IgnoreOtherFiles compares these against a lowercased path, so they must stay lowercase
        /// and end in a backslash. "System\a.u" matches "system\". "system-e\x" does not, because
        /// the character after "system" is '-'.
        /// </summary>
        public const string FolderPathStartWithOnCustomCheckRu = "system\\";
        public const string FolderPathStartWithOnCustomCheckEn = "system-e\\";
        /// <summary>
        /// Условия в файловой проверке
        /// </summary>
        public static class RulesForCheckTool
        {
            //Пропускается ini файл, на быстрой проверке
            public static Predicate<FileInfo> IgnoreIniFile = (info) =>
            {
                // This rule applies only during a custom check. EndsWith is case-sensitive here,
                // so a path ending in ".INI" is not matched.
                if (CommonTools.Instance.IsCustomCheckStarted)
                {
                    bool isIniFile = info.MyFilePath.Path.EndsWith(".ini");
                    return isIniFile;
                }
                return false;
            };

            //Проверка хешей файлов
            public static Predicate<FileInfo> CheckHash = (info) => CommonTools.Instance.CheckHash(info);

            //Игнорирует иностранные файлы, если пользователь играет на русском языке
            public static Predicate<FileInfo> IgnoreEnFileForRuUser = (fileToCheck) =>
            {
                if (CommonTools.Instance.IsRussian() && fileToCheck.IsEngFile)
                {
                    return true;
                }
                return false;
            };

            //Игнорирует русские файлы, если пользователь играет на иностранном языке
            public static Predicate<FileInfo> IgnoreRuFileForEnUser = (fileToCheck) =>
            {
                // Unlike IgnoreOtherFiles, this rule does not lowercase the path, so only an exact
                // "system\" prefix matches.
                if (!CommonTools.Instance.IsRussian() && fileToCheck.MyFilePath.Path.StartsWith(Config.FolderPathStartWithOnCustomCheckRu))
                {
                    return true;
                }
                return false;
            };

            //Игнорирует файлы, если пользователь выбрал папку system для проверки
            public static Predicate<FileInfo> IgnoreOtherFiles = (fileToCheck) =>
            {
                // Outside a custom check, every file passes this rule. During one, any file
                // outside system\ and system-e\ is skipped.
                if (CommonTools.Instance.IsCustomCheckStarted)
                {
                    if (!fileToCheck.MyFilePath.Path.ToLower().StartsWith(Config.FolderPathStartWithOnCustomCheckRu) // Не проверяются файлы, которые не начинаются c system\
                    && !fileToCheck.MyFilePath.Path.ToLower().StartsWith(Config.FolderPathStartWithOnCustomCheckEn))// Не проверяются файлы, которые не начинаются c system-e\
                    {
                        return true;
                    }
                }
                return false;
            };
        }

        #endregion

        #region Limit
        /// <summary>
        /// SettingsPage writes these three limits, keeping each within 1 to 30.
        /// </summary>
        public static int CheckThreadCountLimit = 10;
        public static int LimitDownloadFile = 5;         //Лимит загрузки файла
        public static int LimitUnpackFile = 5;           //Лимит обработки файла
        #endregion

        #region Links

        public static string RegisterLink = "https://online.example/register"; //Ссылка на регистрацию аккаунта

        public static string VkLink = "https://vk.com/example_community";                   //Ссылка на сообщество Вк

        public static string DiscordLink	= "https://discord.com/invite/INVITE_CODE";       //Ссылка на Discord 	

        #endregion

        #region UI

        public static bool PageListBoxVisualOff = true; //Во время обновления игры - не обновлять визуально список

        #endregion
    }
}
