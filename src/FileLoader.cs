using System;
using System.Collections.Generic;
using System.Threading;
using TormeRa.Managers;
using TormeRa.Readers;

namespace TormeRa
{
    // SKELETON: to be written (issues 4 and 5).
    public class FileLoader
    {
        public int maxFiles = 1000;
        public bool isFreeVersionLimitReached;

        /// <summary>Raised off the UI thread: files processed, total files.</summary>
        public event Action<int, int> ProgressReported;

        /// <summary>Raised off the UI thread with LoadFilesCompleted's first six arguments:
        /// filesCount, files, elapsedTime, maxFilesReached, folderPath, reload.</summary>
        public event Action<string, List<FileData>, string, int, string, bool> LoadCompleted;

        public FileLoader(SettingsManager settingsManager, FileReaderFactory readerFactory)
        {
        }

        public void GetAllText(string folderPath, bool reload, CancellationToken token)
        {
            throw new NotImplementedException();
        }
    }
}
