namespace TormeRa
{
    /// <summary>
    /// One file that was read: its full path and the text its reader returned.
    /// </summary>
    public class FileData
    {
        public string FilePath { get; set; }
        public string Text { get; set; }

        public FileData(string filePath, string text)
        {
            FilePath = filePath;
            Text = text;
        }
    }
}
