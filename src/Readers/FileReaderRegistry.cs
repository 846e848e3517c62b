using System.Collections.Generic;

namespace TormeRa.Readers
{
    // SKELETON: to be written (issue 4).
    public class FileReaderRegistry
    {
        public FileReaderRegistry(List<IFileReader> readers) { }
        public IFileReader GetReader(string filePath) { throw new System.NotImplementedException(); }
        public string GetReaderName(string filePath) { throw new System.NotImplementedException(); }
        public string ReadFile(string filePath) { throw new System.NotImplementedException(); }
    }
}
