/*
 * Runs one background folder load at a time and turns a finished load into progress HTML, the
 * shared file list and a per-folder disk cache. LoadFiles clears the log, the list and the browser
 * page, then starts FileLoader.GetAllText on a pool thread with a fresh cancellation token.
 * LoadFilesCompleted takes the results of a finished load. It drops the folder's old cache entry
 * on reload, shows the count and ready messages, replaces DicFiles and saves a new cache entry.
 * The cache index is the SettingsManager dictionary, which this class reads and changes directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TormeRa.Cache;
using TormeRa.Localization;
using TormeRa.Properties;

namespace TormeRa.Managers
{
    /// <summary>
    /// Manages file loading and caching operations
    /// </summary>
    public class FileLoadingManager
    {
        private readonly FileLoader _fileLoader;
        private readonly BrowserManager _browserManager;
        private readonly SettingsManager _settingsManager;
        private readonly HtmlLibrary _htmlLibrary;
        private readonly FolderCacheService _folderCacheService;
        /// <summary>
        /// Replaced on each LoadFiles call; StopReadingFiles cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource _fileLoadCts;
        /// <summary>
        /// Null until the first load. Every in-progress check in this class reads this task, so a
        /// load counts as running until GetAllText returns.
        /// </summary>
        private Task _fileLoadTask;

        /// <summary>
        /// Cleared when a load starts and replaced by the loaded list in LoadFilesCompleted, so it
        /// is empty in between.
        /// </summary>
        public List<FileData> DicFiles { get; private set; }
        public string SelectedFolderPath { get; set; }

        public FileLoadingManager(FileLoader fileLoader, BrowserManager browserManager,
            SettingsManager settingsManager, HtmlLibrary htmlLibrary)
        {
            _fileLoader = fileLoader;
            _browserManager = browserManager;
            _settingsManager = settingsManager;
            _htmlLibrary = htmlLibrary;
            // The cache service is built here, not passed in, so this class alone saves and
            // deletes cache data, while the index of cache keys lives in SettingsManager.
            _folderCacheService = new FolderCacheService(new FolderCacheSerializer());
            DicFiles = new List<FileData>();
        }

        public bool CanStartNewLoad()
        {
            // True before the first load or once the last one has finished, faulted or been
            // cancelled, since IsCompleted covers all three.
            return _fileLoadTask == null || _fileLoadTask.IsCompleted;
        }

        public void LoadFiles(bool reload)
        {
            // A second call while a load runs is ignored, not queued.
            if (!CanStartNewLoad())
                return;

            _fileLoadCts = new CancellationTokenSource();
            var token = _fileLoadCts.Token;

            // Old state is cleared before the task starts, so the log and DicFiles hold only this
            // load's data.
            _settingsManager.ClearLogFile();
            DicFiles.Clear();

            _browserManager.ResetProgressBar();

            // The localized format takes the folder path as its one argument, and an empty div
            // with id files-counter is appended after the progress bar.
            var html = string.Format(LocalizationManager.GetString("FileLoadingInitialHtml"), SelectedFolderPath) +
                       _htmlLibrary.progressBar + "<div id='files-counter'></div>";
            _browserManager.ChangeHtml(html);

            // The token also goes to Task.Run, so a cancel before the task starts leaves it
            // Canceled without running GetAllText. After that, stopping depends on GetAllText
            // watching the token.
            _fileLoadTask = Task.Run(() =>
            {
                _fileLoader.GetAllText(SelectedFolderPath, reload, token);
            }, token);

            // Handle exceptions in fire-and-forget task
            _fileLoadTask.ContinueWith(t =>
            {
                // Only faults reach this continuation; a cancelled task skips it. GetBaseException
                // gives the innermost exception of the AggregateException.
                _settingsManager.LogToFile("File loading task faulted: " + t.Exception?.GetBaseException().Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// filesCount arrives as text and must be a plain integer, because it is parsed with
        /// int.Parse below.
        /// </summary>
        public void LoadFilesCompleted(string filesCount, List<FileData> loadedFiles,
            string elapsedTime, int maxFilesReached, string folderPath, bool reload,
            int appLicense, TextBox activeControl)
        {
            if (reload)
            {
                // Removing the old entry first means SaveFolderCache below finds no entry for the
                // path and writes a fresh one.
                RemoveReloadedFolder(folderPath);
            }

            var totalFilesHtml = BuildFilesCountMessage(filesCount, elapsedTime, maxFilesReached, appLicense);
            var readyMessage = GetReadyMessage(maxFilesReached, appLicense);

            var finalHtml = totalFilesHtml + "<br>" + readyMessage;
            _browserManager.AddHtml(finalHtml);
            // A non-numeric count throws here, before DicFiles and the cache are updated.
            _browserManager.ProgressBarCompleted(int.Parse(filesCount));
            _browserManager.UpdateHistoryAtCurrentPosition();

            // The list passed in becomes DicFiles itself, not a copy.
            DicFiles = loadedFiles;

            SaveFolderCache(folderPath, loadedFiles);

            // With a null control, focus is left where it is.
            if (activeControl != null)
            {
                activeControl.Focus();
            }
        }

        /// <summary>
        /// Finds the folder's entry by path through FolderCacheIndex.FindByFolder; with no match
        /// nothing changes. Otherwise the key leaves the in-memory index and its data is deleted,
        /// but the index file is only rewritten later, by SaveFolderCache when caching is enabled.
        /// </summary>
        private void RemoveReloadedFolder(string folderPath)
        {
            var appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TormeRa");
            var cacheEntry = FolderCacheIndex.FindByFolder(ToFolderCacheEntries(_settingsManager.DicReadedFoldersIds), folderPath);
            if (cacheEntry == null)
                return;

            _settingsManager.DicReadedFoldersIds.Remove(cacheEntry.CacheKey);
            _folderCacheService.Delete(appDataDir, cacheEntry.CacheKey);
        }

        private string BuildFilesCountMessage(string filesCount, string elapsedTime, int maxFilesReached, int appLicense)
        {
            // A colon in elapsedTime, as in 1:05, picks the minutes label; anything else, such as
            // 12.3, picks seconds.
            var timeUnit = elapsedTime.Contains(":") ? LocalizationManager.GetString("TimeMinutes") : LocalizationManager.GetString("TimeSeconds");

            // When maxFilesReached is 1, the message carries only the time, with
            // maxFilesProVersion HTML appended when appLicense is 1. The count is formatted only
            // in the other branch.
            if (maxFilesReached == 1)
            {
                if (appLicense == 1)
                {
                    return string.Format(LocalizationManager.GetString("FileLoadingProcessedMillionHtml"),
                               elapsedTime, timeUnit) + _htmlLibrary.maxFilesProVersion;
                }
                else
                {
                    return string.Format(LocalizationManager.GetString("FileLoadingProcessedFreeHtml"),
                        elapsedTime, timeUnit);
                }
            }
            else
            {
                // N0 adds the current UI culture's group separators with no decimals, so 1234567
                // shows as 1,234,567 in English.
                var formattedFilesCount = int.Parse(filesCount).ToString("N0", CultureInfo.CurrentUICulture);
                return string.Format(LocalizationManager.GetString("FileLoadingProcessedHtml"),
                    formattedFilesCount, elapsedTime, timeUnit);
            }
        }

        private string GetReadyMessage(int maxFilesReached, int appLicense)
        {
            // appLicense 1 gets the pro ready text whatever maxFilesReached is. Otherwise the free
            // text is used, with maxFilesFreeVersion appended when maxFilesReached is 1.
            if (appLicense == 1)
            {
                return _htmlLibrary.readyProVersion;
            }
            else
            {
                if (maxFilesReached == 1)
                {
                    return _htmlLibrary.readyFreeVersion + _htmlLibrary.maxFilesFreeVersion;
                }
                else
                {
                    return _htmlLibrary.readyFreeVersion;
                }
            }
        }

        private void SaveFolderCache(string folderPath, List<FileData> dicFiles)
        {
            var foldersTextCount = Settings.Default.foldersTextCount;
            // Caching is off when the foldersTextCount setting is 0 or less.
            if (foldersTextCount > 0)
            {
                var existingCacheEntry = FolderCacheIndex.FindByFolder(ToFolderCacheEntries(_settingsManager.DicReadedFoldersIds), folderPath);
                // A folder already in the index keeps its old entry, so a load that is not a
                // reload saves nothing for a cached folder.
                if (existingCacheEntry == null)
                {
                    // The new key is derived from the current time.
                    var cacheKey = FolderCacheIndex.CreateCacheKey(DateTime.Now);
                    var appDataDir =
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "TormeRa");

                    if (!Directory.Exists(appDataDir))
                        Directory.CreateDirectory(appDataDir);

                    try
                    {
                        // Limits are 1024L * 1024 * 1024 = 1,073,741,824 bytes for the cache file,
                        // 20 * 1024 * 1024 = 20,971,520 for extracted text length, and the
                        // maxSizeAll setting as the text-file limit in MB.
                        var filesCount = _folderCacheService.Save(appDataDir, cacheKey, dicFiles, new FolderCacheSaveOptions
                        {
                            MaxCacheFileSizeBytes = 1024L * 1024 * 1024,
                            MaxExtractedTextLength = 20 * 1024 * 1024,
                            MaxTextFileSizeMb = Settings.Default.maxSizeAll
                        });

                        // The index stores the count returned by Save, not dicFiles.Count.
                        _settingsManager.DicReadedFoldersIds.Add(cacheKey, (folderPath, filesCount));

                        // At most one entry is evicted per save. With foldersTextCount 3 and three
                        // cached folders, a fourth makes Count 4, and the oldest key's data and
                        // index entry are removed.
                        if (_settingsManager.DicReadedFoldersIds.Count > foldersTextCount)
                        {
                            var oldestCacheKey = FolderCacheIndex.FindOldestCacheKey(_settingsManager.DicReadedFoldersIds.Keys);
                            if (oldestCacheKey != null)
                            {
                                _folderCacheService.Delete(appDataDir, oldestCacheKey);
                                _settingsManager.DicReadedFoldersIds.Remove(oldestCacheKey);
                            }
                        }

                        // The index file is written only after the add and any eviction, so it
                        // matches the dictionary.
                        _settingsManager.SaveReadedFoldersNamesFile();
                    }
                    catch (Exception ex)
                    {
                        // Cache is an optimization, not a requirement. Keep the current folder searchable.
                        try { _folderCacheService.Delete(appDataDir, cacheKey); } catch { }
                        // The new key goes with its deleted data. The index is saved again even
                        // after a failure, because the dictionary may have lost an evicted key.
                        _settingsManager.DicReadedFoldersIds.Remove(cacheKey);
                        // Each cleanup step swallows its own exception, so the original error is
                        // still logged.
                        try { _settingsManager.SaveReadedFoldersNamesFile(); } catch { }
                        _settingsManager.LogToFile("Could not save folder cache for " + folderPath + ": " + ex.Message + ". The folder remains searchable for the current session.");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adapts the index dictionary to FolderCacheEntry objects for FolderCacheIndex. Select is
        /// lazy, so the dictionary is read only when the lookup enumerates it.
        /// </summary>
        private static IEnumerable<FolderCacheEntry> ToFolderCacheEntries(Dictionary<string, (string folderPath, int filesCount)> cacheIndex)
        {
            return cacheIndex.Select(x => new FolderCacheEntry(x.Key, x.Value.folderPath, x.Value.filesCount));
        }

        public void StopReadingFiles()
        {
            // Does nothing when no load is running.
            if (_fileLoadTask != null && !_fileLoadTask.IsCompleted)
            {
                _fileLoadCts?.Cancel();
                // Waits at most 3000 ms. After a timeout the task may still be running while the
                // stopped page is shown. Wait wraps a fault or cancellation in AggregateException,
                // which is caught here.
                try { _fileLoadTask.Wait(3000); }
                catch (AggregateException) { }
                _browserManager.ChangeHtml(_htmlLibrary.readingFilesStopped);
            }
        }

        public bool IsFileLoadingInProgress()
        {
            // The negation of CanStartNewLoad.
            return _fileLoadTask != null && !_fileLoadTask.IsCompleted;
        }

        public Task GetFileLoadTask()
        {
            // Null before the first load. MakeSearch in SearchManager has a fileLoadTask parameter
            // and refuses to search while that task is incomplete.
            return _fileLoadTask;
        }
    }
}
