/*
 * Converts an EPUB book to plain text with the EpubSharp library. Any load or conversion exception
 * is reported through the error callback with the file path, and null is returned instead.
 */
using System;

namespace TormeRa.Readers
{
    public class EpubReader : IFileReader
    {
        private readonly Action<string, string> _logError;

        public EpubReader(Action<string, string> logError)
        {
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // The extension is expected without its dot, and case is ignored.
            return fileExtension.Equals("epub", StringComparison.OrdinalIgnoreCase);
        }

        public string ReadText(string filePath)
        {
            try
            {
                var file = EpubSharp.EpubReader.Read(filePath);
                return file.ToPlainText();
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }
    }
}
