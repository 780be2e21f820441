/*
 * Keeps a relative file path and the folder part derived from it by splitting on backslashes.
 */
namespace UpdaterApp.Tools.UpdaterCheckTools.Structs
{
    public class FilePath
    {
        public string Path { get; set; }

        public string FolderPath { get; set; }
        
        public FilePath(string path)
        {
            Path = path;
            GenerateFolderPath();
        }

        private void GenerateFolderPath()
        {
            var pathParts = Path.Split('\\');
            // Example: data\sub\a.dll gives data\sub\ with a trailing backslash; data\a.dll gives
            // data without one, and a.dll gives a.dll.
            if (pathParts.Length > 2)
            {
                var folderPath = "";
                for (var i = 0; i < pathParts.Length - 1; i++)
                    folderPath += pathParts[i] + '\\';

                FolderPath = folderPath;
            }
            else
            {
                FolderPath = pathParts[0];
            }
        }

    }
}
