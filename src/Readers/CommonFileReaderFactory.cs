using System;
using System.Collections.Generic;

namespace TormeRa.Readers
{
    // SKELETON: to be written (issue 4).
    public static class CommonFileReaderFactory
    {
        public static List<IFileReader> CreateBaseReaders(string textFileExtensions, int maxPdfSizeMb,
            Action<string, string> logError, Action<string> logMessage, int unused)
        {
            return new List<IFileReader>();
        }
    }
}
