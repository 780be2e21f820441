/*
 * Holds the expected MD5 text of a listed file, which CommonTools.CheckHash compares as stored.
 */
namespace UpdaterApp.Tools.UpdaterCheckTools.Structs
{
    public class FileHash{
        public FileHash(string hash)
        {
            Hash = hash;
        }

        public string Hash { get; set; }
    }
}
