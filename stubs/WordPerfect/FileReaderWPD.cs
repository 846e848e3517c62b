// SKELETON: to be written (issue 4).
namespace FileReaderWPDLibrary
{
    public class FileReaderWPD
    {
        public string ReadFileWPD(string path) { throw new System.NotImplementedException(); }
    }
}
