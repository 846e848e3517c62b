using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TormeRa.Cache;
using TormeRa.Managers;
using TormeRa.Properties;
using TormeRa.Readers;

namespace TormeRa
{
    /// <summary>
    /// Reads the text of a folder's files, or takes it from the folder cache, off the UI thread.
    /// </summary>
    public class FileLoader
    {
        // The free-version cap; LicenseManager raises it for Pro and trial.
        public int maxFiles = 1000;
        public bool isFreeVersionLimitReached;

        /// <summary>Raised off the UI thread: files processed, total files.</summary>
        public event Action<int, int> ProgressReported;

        /// <summary>Raised off the UI thread with LoadFilesCompleted's first six arguments:
        /// filesCount, files, elapsedTime, maxFilesReached, folderPath, reload.</summary>
        public event Action<string, List<FileData>, string, int, string, bool> LoadCompleted;

        private readonly SettingsManager _settingsManager;
        private readonly FileReaderFactory _readerFactory;
        private readonly FolderCacheService _folderCacheService = new FolderCacheService(new FolderCacheSerializer());

        public FileLoader(SettingsManager settingsManager, FileReaderFactory readerFactory)
        {
            _settingsManager = settingsManager;
            _readerFactory = readerFactory;
        }

        public void GetAllText(string folderPath, bool reload, CancellationToken token)
        {
            var stopwatch = Stopwatch.StartNew();
            var maxFilesReached = 0;
            List<FileData> files = null;

            var cacheEntry = reload ? null : FolderCacheIndex.FindByFolder(
                _settingsManager.DicReadedFoldersIds.Select(x => new FolderCacheEntry(x.Key, x.Value.Item1, x.Value.Item2)), folderPath);
            if (cacheEntry != null)
            {
                // The same directory that FileLoadingManager saves the cache into.
                files = _folderCacheService.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TormeRa"), cacheEntry.CacheKey);
                if (files == null)
                {
                    // Completing as a reload makes FileLoadingManager replace the entry whose
                    // cache file is gone.
                    _settingsManager.LogToFile("Folder cache missing or unreadable, reading from disk: " + folderPath);
                    reload = true;
                }
                else if (files.Count >= maxFiles)
                {
                    // A cache saved under a higher cap is cut to the current one.
                    files = files.Take(maxFiles).ToList();
                    maxFilesReached = 1;
                }
            }

            if (files == null)
            {
                var paths = EnumerateFiles(folderPath, FileEnumerationOptionsFactory.CreateFromSettings(), token).Take(maxFiles + 1).ToList();
                if (paths.Count > maxFiles)
                {
                    paths.RemoveAt(maxFiles);
                    maxFilesReached = 1;
                }
                files = ReadFiles(paths, token);
            }

            isFreeVersionLimitReached = maxFilesReached == 1;
            var elapsed = stopwatch.Elapsed;
            var elapsedTime = elapsed.TotalMinutes >= 1
                ? string.Format("{0}:{1:00}", (int)elapsed.TotalMinutes, elapsed.Seconds)
                : elapsed.TotalSeconds.ToString("0.00");
            LoadCompleted?.Invoke(files.Count.ToString(), files, elapsedTime, maxFilesReached, folderPath, reload);
        }

        private List<FileData> ReadFiles(List<string> paths, CancellationToken token)
        {
            var files = new List<FileData>();
            // BrowserManager.ProgressBarStep moves 1% per call, so about 100 reports are made.
            var reportEvery = Math.Max(1, paths.Count / 100);
            for (var i = 0; i < paths.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    var text = _readerFactory.ReadFile(paths[i]);
                    if (string.IsNullOrEmpty(text))
                        _settingsManager.LogToFile("No text read from " + paths[i]);
                    else
                        files.Add(new FileData(paths[i], text));
                }
                catch (Exception ex)
                {
                    _settingsManager.LogToFile("Could not read " + paths[i] + ": " + ex.Message);
                }
                if ((i + 1) % reportEvery == 0)
                    ProgressReported?.Invoke(i + 1, paths.Count);
            }
            return files;
        }

        /// <summary>
        /// The folder's files whose type is switched on and that are within the size setting,
        /// the folder's own files before its subfolders'. A folder that cannot be listed is
        /// logged and skipped.
        /// </summary>
        private IEnumerable<string> EnumerateFiles(string folderPath, FileEnumerationOptions options, CancellationToken token)
        {
            var maxBytes = Settings.Default.maxSizeAll * 1024L * 1024;
            var folders = new Queue<string>();
            folders.Enqueue(folderPath);
            while (folders.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                var folder = new DirectoryInfo(folders.Dequeue());
                FileInfo[] files;
                try
                {
                    files = folder.GetFiles();
                    if (options.IncludeSubfolders)
                        foreach (var subfolder in folder.GetDirectories())
                            folders.Enqueue(subfolder.FullName);
                }
                catch (Exception ex)
                {
                    _settingsManager.LogToFile("Could not list " + folder.FullName + ": " + ex.Message);
                    continue;
                }
                foreach (var file in files)
                {
                    if (options.IsFileTypeIncluded(file.FullName) && file.Length <= maxBytes)
                        yield return file.FullName;
                }
            }
        }
    }
}
