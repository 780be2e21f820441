/*
 * Checks through reflection how CheckManagerThread's private CheckNeedToUpdateFile answers for
 * single files.lst lines. Each test first writes files into a fresh temporary folder that is made
 * the current folder, then sets the shared CommonTools.Instance.IsCustomCheckStarted flag that
 * picks between the two check modes. The constructor and Dispose swap the process-wide current
 * folder in and back, and Dispose deletes the folder with everything written into it.
 */
using System;
using System.IO;
using System.Reflection;
using UpdaterApp.Tools;
using UpdaterApp.Tools.UpdateTools.Threads;
using Xunit;
using FileInfo = UpdaterApp.Tools.UpdaterCheckTools.Structs.FileInfo;

namespace UpdaterApp.Tests
{
    /// <summary>
    /// Which files "Start Game" and "Full Check" update, as CheckManagerThread decides it from
    /// files.lst lines in the game folder (the current folder).
    /// </summary>
    public class CheckRulesTests : IDisposable
    {
        private readonly string _previousFolder = Directory.GetCurrentDirectory();
        private readonly string _gameFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CheckRulesTests()
        {
            Directory.CreateDirectory(_gameFolder);
            Directory.SetCurrentDirectory(_gameFolder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousFolder);
            Directory.Delete(_gameFolder, true);
        }

        /// <summary>
        /// Splits the line at '|' into the path, MD5 and size fields that FileInfo takes; IsEngFile
        /// is set apart because a single line carries no [eng] block around it.
        /// </summary>
        private static bool NeedsUpdate(string filesLstLine, bool isEngFile = false)
        {
            var method = typeof(CheckManagerThread).GetMethod("CheckNeedToUpdateFile", BindingFlags.NonPublic | BindingFlags.Static);
            var file = new FileInfo(filesLstLine.Split('|')) { IsEngFile = isEngFile };
            return (bool)method.Invoke(null, new object[] { file });
        }

        [Fact]
        public void StartGameUpdatesOnlyChangedGameFiles()
        {
            File.WriteAllText("system\\Engine.u", "engine");
            File.WriteAllText("system\\Core.u", "old core");
            File.WriteAllText("maps\\20_21.unr", "map");
            // The flag lives on a singleton, so each test sets it before its checks rather than
            // relying on what another test left there.
            CommonTools.Instance.IsCustomCheckStarted = true;

            Assert.False(NeedsUpdate("maps\\20_21.unr|00000000000000000000000000000000|3"));
            Assert.False(NeedsUpdate("system\\l2.ini|00000000000000000000000000000000|10"));
            Assert.True(NeedsUpdate("system\\Missing.u|00000000000000000000000000000000|10"));
            Assert.True(NeedsUpdate("system\\Core.u|00000000000000000000000000000000|8"));
            // This line carries the file's own hash, taken from CommonTools, so the file counts as
            // unchanged and no update is expected.
            Assert.False(NeedsUpdate("system\\Engine.u|" + CommonTools.GetMd5HashFromFile("system\\Engine.u") + "|6"));
            Assert.False(NeedsUpdate("system-e\\Missing.u|00000000000000000000000000000000|10", isEngFile: true));
        }

        [Fact]
        public void FullCheckUpdatesChangedFilesOutsideSystem()
        {
            File.WriteAllText("maps\\20_21.unr", "old map");
            CommonTools.Instance.IsCustomCheckStarted = false;

            Assert.True(NeedsUpdate("maps\\20_21.unr|00000000000000000000000000000000|7"));
        }
    }
}
