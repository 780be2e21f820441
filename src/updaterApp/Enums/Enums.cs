/*
 * Declares two enums: Langs, with two values, and MyErrorType, whose values are passed to
 * Logger.OnError to mark the stage where an exception was caught.
 */
using UpdaterApp.Tools.UpdaterCheckTools.Structs;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;


namespace UpdaterApp.Enums
{
    public enum Langs
    {
        Russian,
        English
    }
	/// <summary>
	/// Each value tags one catch site: the file check worker logs ErrorWhenCheckFiles, and the
	/// unpack worker logs ErrorWhenUnpack.
	/// </summary>
	public enum MyErrorType
	{
        ErrorWhenDownload1,
		ErrorWhenDownload2,
		ErrorWhenUnpack,
		ErrorWhenDownloadDll,
		ErrorWhenDownloadFlsLst,
		ErrorWhenDownloadUpdCurAppFile,
		ErrorWhenVersionCheck,
		ErrorNullResponseStream,
		ErrorWhenServerMatch,
		ErrorWhenCheckRules,
		ErrorWhenCheckFiles,
		ErrorWhenPrepareForCheck,
		ErrorOnFileDownloaded,
        ErrorOnFileListChecked,

        ErrorWhenAppStarted,
		ErrorWhenLanguageSelected,
		ErrorWhenCreatePages,

        ErrorWhenAddFileDownload,

        ErrorWhenExecuteActionOnMainThread,
        ErrorWhenExecuteOnMainThread,
        ErrorWhenCheckHash,

        ErrorWhenWorkDownloadThread
    }
}
