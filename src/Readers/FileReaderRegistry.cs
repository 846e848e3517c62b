using System.Collections.Generic;
using System.IO;

namespace TormeRa.Readers
{
    /// <summary>
    /// Picks the reader for a path by its extension: the first reader in the list that takes the
    /// extension wins.
    /// </summary>
    public class FileReaderRegistry
    {
        private readonly List<IFileReader> _readers;

        public FileReaderRegistry(List<IFileReader> readers)
        {
            _readers = readers;
        }

        public IFileReader GetReader(string filePath)
        {
            // Readers take the extension without its dot; a path with no extension passes "",
            // which no reader takes.
            string extension = Path.GetExtension(filePath).TrimStart('.');
            return _readers.Find(r => r.CanRead(extension));
        }

        public string GetReaderName(string filePath)
        {
            return GetReader(filePath)?.GetType().Name;
        }

        /// <summary>
        /// Returns null when no reader takes the file's type; otherwise the reader's result, which
        /// is itself null or empty for a file it could not read.
        /// </summary>
        public string ReadFile(string filePath)
        {
            return GetReader(filePath)?.ReadText(filePath);
        }
    }
}
