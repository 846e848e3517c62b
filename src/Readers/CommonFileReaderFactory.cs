using System;
using System.Collections.Generic;

namespace TormeRa.Readers
{
    /// <summary>
    /// Builds the readers every edition has: plain text, PDF, and OpenDocument text and
    /// spreadsheets.
    /// </summary>
    public static class CommonFileReaderFactory
    {
        /// <summary>
        /// textFileExtensions is a space-bounded list such as " .txt .c "; maxPdfPages caps the
        /// pages read from one PDF, and 0 reads them all.
        /// </summary>
        public static List<IFileReader> CreateBaseReaders(string textFileExtensions, int maxPdfSizeMb,
            Action<string, string> logError, Action<string> logMessage, int maxPdfPages)
        {
            return new List<IFileReader>
            {
                new TextFileReader(textFileExtensions, logError),
                new PdfReader(maxPdfSizeMb, maxPdfPages, logError, logMessage),
                new OpenDocumentReader(logError)
            };
        }
    }
}
