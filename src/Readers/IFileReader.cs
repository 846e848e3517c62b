namespace TormeRa.Readers
{
    /// <summary>
    /// Reads the text of one kind of file. The extension is passed without its leading dot.
    /// </summary>
    public interface IFileReader
    {
        bool CanRead(string fileExtension);
        string ReadText(string filePath);
    }
}
