using System;
using System.IO;
using System.Text;

namespace TormeRa.Readers
{
    /// <summary>
    /// Reads plain text and source files whose extension is in a space-bounded list.
    /// </summary>
    public class TextFileReader : IFileReader
    {
        private readonly string _extensions;
        private readonly Action<string, string> _logError;

        public TextFileReader(string extensions, Action<string, string> logError)
        {
            _extensions = extensions;
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // Matched as " .ext " so that "c" does not hit ".cpp" or ".cs".
            return _extensions.Contains(" ." + fileExtension.ToLower() + " ");
        }

        public string ReadText(string filePath)
        {
            try
            {
                // The encoding comes from a UTF-8, UTF-16 or UTF-32 byte order mark; a file
                // without one is read as UTF-8.
                using (var reader = new StreamReader(filePath, Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }
    }
}
