/*
 * Owns the app's settings upkeep, its log file and two folder-history indexes kept as JSON files
 * in a LocalApplicationData subfolder. Initialize must run first. It upgrades settings once when
 * NeedUpgrade is set, creates the folder and any missing files, loads both indexes and logs a
 * start line. Each index maps a key to a folder path and file count, and the Add methods add one
 * entry per new path, evicting the smallest key past the foldersTextCount limit. The rest saves
 * and restores window bounds and clears stored data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using TormeRa.Localization;
using TormeRa.Properties;

namespace TormeRa.Managers
{
    /// <summary>
    /// Manages application settings, history, and persistence
    /// </summary>
    public class SettingsManager
    {
        private readonly Form _form;

        public string LogFile { get; private set; }
        public string SearchedFoldersFile { get; private set; }
        public string WindowsIndexFoldersFile { get; private set; }
        /// <summary>
        /// FileLoadingManager adds and removes entries directly on this dictionary.
        /// </summary>
        public Dictionary<string, (string, int)> DicReadedFoldersIds { get; private set; }
        public Dictionary<string, (string, int)> DicWindowsIndexFoldersIds { get; private set; }

        public SettingsManager(Form form)
        {
            _form = form;
            DicReadedFoldersIds = new Dictionary<string, (string, int)>();
            DicWindowsIndexFoldersIds = new Dictionary<string, (string, int)>();
        }

        public void Initialize()
        {
            // Handle settings upgrade
            if (Settings.Default.NeedUpgrade)
            {
                try
                {
                    // Upgrade copies values from the previous version's settings. A failure is
                    // logged and the flag is still cleared, so the upgrade is tried only once.
                    Settings.Default.Upgrade();
                }
                catch (Exception ex)
                {
                    // LogFile is not set until InitLogFile runs, so the constant path is used
                    // directly.
                    try { File.AppendAllText(Constants.LOG_FILE, DateTime.Now.ToString() + " Settings.Upgrade() failed: " + ex.Message + Environment.NewLine); } catch { }
                }
                Settings.Default.NeedUpgrade = false;
                Settings.Default.lastVersion = Constants.APP_VERSION;
                Settings.Default.Save();
            }

            // Must come before the LogToFile call below, which writes to LogFile.
            InitLogFile();

            // Log the runtime DistributionChannel
            LogToFile("TormeRa " + Constants.APP_VERSION + " channel=" + DeploymentConfig.DistributionChannel);
        }

        private void InitLogFile()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            LogFile = Constants.LOG_FILE;
            // The per-folder cache index lives under TormeRa, while FileLoadingManager writes its
            // cache data under TormeRa.
            SearchedFoldersFile = appData + @"\SeekFast\searchedTextFile.txt";
            WindowsIndexFoldersFile = appData + @"\SeekFast\windowsIndexFolders.txt";

            if (!Directory.Exists(appData + @"\SeekFast"))
            {
                Directory.CreateDirectory(appData + @"\SeekFast");
            }

            if (!File.Exists(LogFile))
            {
                // Explicitly use UTF8 with BOM so external viewers auto-detect the encoding
                // and render non-ASCII log entries correctly.
                File.WriteAllText(LogFile, "", new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            }

            if (!File.Exists(SearchedFoldersFile))
            {
                // File.Create returns an open stream; Close releases it so later reads and writes
                // can open the file.
                File.Create(SearchedFoldersFile).Close();
            }

            if (!File.Exists(WindowsIndexFoldersFile))
            {
                File.Create(WindowsIndexFoldersFile).Close();
            }

            LoadReadedFolders();
            LoadWindowsIndexFolders();
        }

        private void LoadReadedFolders()
        {
            try
            {
                var json = File.ReadAllText(SearchedFoldersFile);
                // Newtonsoft.Json writes value tuples as Item1 and Item2, so the file stores those
                // names, not element names.
                DicReadedFoldersIds = JsonConvert.DeserializeObject<Dictionary<string, (string, int)>>(json);
                // An empty file, as created above, deserializes to null.
                if (DicReadedFoldersIds == null)
                {
                    DicReadedFoldersIds = new Dictionary<string, (string, int)>();
                }
            }
            catch
            {
                // Any read or parse error starts with an empty index instead of stopping startup;
                // the file is replaced on the next save.
                DicReadedFoldersIds = new Dictionary<string, (string, int)>();
            }
        }

        public void SaveReadedFoldersNamesFile()
        {
            var json = JsonConvert.SerializeObject(DicReadedFoldersIds);
            // Unlike the loader above, this catches nothing, so an I/O error reaches the caller.
            File.WriteAllText(SearchedFoldersFile, json);
        }

        private void LoadWindowsIndexFolders()
        {
            try
            {
                var json = File.ReadAllText(WindowsIndexFoldersFile);
                DicWindowsIndexFoldersIds = JsonConvert.DeserializeObject<Dictionary<string, (string, int)>>(json);
                if (DicWindowsIndexFoldersIds == null)
                {
                    DicWindowsIndexFoldersIds = new Dictionary<string, (string, int)>();
                }
            }
            catch
            {
                DicWindowsIndexFoldersIds = new Dictionary<string, (string, int)>();
            }
        }

        public void SaveWindowsIndexFoldersFile()
        {
            var json = JsonConvert.SerializeObject(DicWindowsIndexFoldersIds);
            File.WriteAllText(WindowsIndexFoldersFile, json);
        }

        public void AddWindowsIndexFolderToHistory(string folderPath)
        {
            var foldersTextCount = Settings.Default.foldersTextCount;
            if (foldersTextCount > 0)
            {
                // Paths are compared with ==, so a case or trailing-slash difference counts as a
                // new folder. An existing path keeps its original key.
                var windowsIndexFolderExists = DicWindowsIndexFoldersIds.Values.Any(x => x.Item1 == folderPath);
                if (!windowsIndexFolderExists)
                {
                    // The key is DateTime.Now.Ticks as decimal text, so numeric order is time
                    // order.
                    var dateBasedFileName = string.Format("{0}", DateTime.Now.Ticks);
                    DicWindowsIndexFoldersIds.Add(dateBasedFileName, (folderPath, 0));

                    if (DicWindowsIndexFoldersIds.Count > foldersTextCount)
                    {
                        // With a limit of 2 and keys 100 and 200, adding 300 makes Count 3 and
                        // removes 100. long.Parse requires every key to be numeric text.
                        var oldestKey = DicWindowsIndexFoldersIds.Keys.OrderBy(x => long.Parse(x)).FirstOrDefault();
                        if (oldestKey != null)
                        {
                            DicWindowsIndexFoldersIds.Remove(oldestKey);
                        }
                    }
                    
                    // Written only when an entry was added.
                    SaveWindowsIndexFoldersFile();
                }
            }
        }

        public void AddFolderToHistory(string folderPath, int filesCount)
        {
            var foldersTextCount = Settings.Default.foldersTextCount;
            if (foldersTextCount > 0)
            {
                var foldersExists = DicReadedFoldersIds.Values.Any(x => x.Item1 == folderPath);
                if (!foldersExists)
                {
                    // The same flow as the Windows index method, plus the stored file count and
                    // deletion of the evicted key's .txt file.
                    var dateBasedFileName = string.Format("{0}", DateTime.Now.Ticks);
                    var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (!Directory.Exists(appData + @"\SeekFast"))
                    {
                        Directory.CreateDirectory(appData + @"\SeekFast");
                    }

                    DicReadedFoldersIds.Add(dateBasedFileName, (folderPath, filesCount));

                    if (DicReadedFoldersIds.Count > foldersTextCount)
                    {
                        var oldestKey = DicReadedFoldersIds.Keys.OrderBy(x => long.Parse(x)).FirstOrDefault();
                        if (oldestKey != null)
                        {
                            // Evicting an entry also deletes its text file "<key>.txt" under
                            // TormeRa.
                            var textFile = appData + @"\SeekFast\" + oldestKey + ".txt";
                            if (File.Exists(textFile))
                            {
                                File.Delete(textFile);
                            }

                            DicReadedFoldersIds.Remove(oldestKey);
                        }
                    }
                    
                    SaveReadedFoldersNamesFile();
                }
            }
        }

        public void DeleteFileContents()
        {
            // Only files directly in the folder are deleted, not subfolders. The comparison uses
            // file names only, so any file named like the trial file is kept.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SeekFast";
            if (Directory.Exists(appData))
            {
                // This deletes the folder's files, including the index files, which InitLogFile
                // recreates on the next start; the trial state stays, so no new trial starts.
                foreach (var file in Directory.GetFiles(appData))
                    if (Path.GetFileName(file) != Path.GetFileName(Constants.TRIAL_FILE_PATH))
                        File.Delete(file);
            }
        }

        public void ClearRecentFolders()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SeekFast";
            // Delete per-folder cache files referenced by index
            foreach (var cacheKey in DicReadedFoldersIds.Keys)
            {
                // Keys are read before the Clear below, so each indexed key's .cache file is tried
                // once under a separate LocalApplicationData subfolder; missing files are skipped.
                var textFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TormeRa", cacheKey + ".cache");
                if (File.Exists(textFile))
                    File.Delete(textFile);
            }
            // Both indexes are emptied and written out as {}, so the next start loads empty
            // dictionaries.
            DicReadedFoldersIds.Clear();
            DicWindowsIndexFoldersIds.Clear();
            SaveReadedFoldersNamesFile();
            SaveWindowsIndexFoldersFile();
        }

        public void DeleteSettings()
        {
            // Restores the settings' default values; the index files and log are untouched.
            Settings.Default.Reset();
        }

        public void SaveFormPosition()
        {
            if (_form.WindowState == FormWindowState.Maximized)
            {
                // While maximized or minimized, RestoreBounds holds the normal-state bounds, so
                // the size saved is the one to restore to.
                Settings.Default.Location = _form.RestoreBounds.Location;
                Settings.Default.Size = _form.RestoreBounds.Size;
                Settings.Default.Maximized = true;
                Settings.Default.Minimized = false;
            }
            else if (_form.WindowState == FormWindowState.Normal)
            {
                Settings.Default.Location = _form.Location;
                Settings.Default.Size = _form.Size;
                Settings.Default.Maximized = false;
                Settings.Default.Minimized = false;
            }
            else
            {
                Settings.Default.Location = _form.RestoreBounds.Location;
                Settings.Default.Size = _form.RestoreBounds.Size;
                Settings.Default.Maximized = false;
                Settings.Default.Minimized = true;
            }
            Settings.Default.Save();
        }

        public void RestoreFormPosition()
        {
            var location = Settings.Default.Location;
            var size = Settings.Default.Size;

            // Zero location and size with neither flag set is treated as nothing saved, and the
            // window opens maximized.
            bool allZero = (location.X == 0 && location.Y == 0 && size.Width == 0 && size.Height == 0 
                          && !Settings.Default.Maximized && !Settings.Default.Minimized);

            if (allZero)
            {
                _form.WindowState = FormWindowState.Maximized;
            }
            else
            {
                // Location and Size below are still applied in the maximized or minimized case.
                if (Settings.Default.Maximized)
                {
                    _form.WindowState = FormWindowState.Maximized;
                }
                else if (Settings.Default.Minimized)
                {
                    _form.WindowState = FormWindowState.Minimized;
                }

                // Only a location of 0, 0, the setting's default, is left to the system.
                if (location.X != 0 || location.Y != 0)
                {
                    _form.Location = location;
                }

                // Size is applied only when both sides are nonzero; a saved 800 by 0 is ignored.
                if (size.Width != 0 && size.Height != 0)
                {
                    _form.Size = size;
                }
            }
        }

        public void ClearLogFile()
        {
            // Opening a StreamWriter on a path overwrites the file, so the log becomes empty;
            // Flush adds nothing.
            using (var sw = new StreamWriter(LogFile))
            {
                sw.Flush();
            }
        }

        public void LogToFile(string logText)
        {
            // FileMode.Append creates a missing file and writes at its end. StreamWriter emits the
            // UTF-8 BOM only at position 0, so entries added to existing text get none. The file
            // is closed after each line.
            using (var sw = new StreamWriter(new FileStream(LogFile, FileMode.Append, FileAccess.Write), System.Text.Encoding.UTF8))
            {
                sw.WriteLine("{0}", logText);
            }
        }
    }
}
