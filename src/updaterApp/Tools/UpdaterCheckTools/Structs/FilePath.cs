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
            var list = Path.Split('\\');
            if (list.Length > 2)
            {
                var temp = "";
                for (var i = 0; i < list.Length - 1; i++)
                    temp += list[i] + '\\';

                FolderPath = temp;
            }
            else
            {
                FolderPath = list[0];
            }
        }

    }
}
