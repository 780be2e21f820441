/*
 * Holds a listed size in bytes; long.Parse throws on text that is not a whole number.
 */
namespace UpdaterApp.Tools.UpdaterCheckTools.Structs
{
    public class FileSize
    {
        public FileSize(string size)
        {
            Size = long.Parse(size);
        }

        public long Size { get; set; }
    }
}
