/*
 * Drives the real main window end to end. Form1 runs on one long-lived STA thread with its own
 * message loop, and each test hands it a scenario through RunForm. A timer in that loop records
 * and closes every message box and passes any other modal dialog, once, to the action a test
 * stored in _useDialog, so modal flows never block. Waiting is done by pumping messages until the
 * page HTML or a manager's state shows the expected result. The constructor makes the start look
 * like a first run, and Dispose writes every setting and per-user file back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using TormeRa.Properties;
using Xunit;

namespace TormeRa.Tests
{
    /// <summary>
    /// The jobs as the program runs them: Form1 on a UI thread of its own, its controls and links.
    /// The per-user files and settings that the start changes are put back afterwards.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Order matters: the constructor and the tests use index 2 for the recent-folders text
        /// file.
        /// </summary>
        private static readonly string[] UserFiles =
        {
            Constants.TRIAL_FILE_PATH, Constants.LOG_FILE, Path.Combine(Path.GetDirectoryName(Constants.TRIAL_FILE_PATH), "searchedTextFile.txt"), Path.Combine(Path.GetDirectoryName(Constants.TRIAL_FILE_PATH), "windowsIndexFolders.txt")
        };
        /// <summary>
        /// Captured before the constructor deletes anything, so Dispose can restore or remove each
        /// file.
        /// </summary>
        private readonly Dictionary<string, byte[]> _savedFiles = UserFiles.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
        /// <summary>
        /// Takes every setting, not only those a test touches, because the window itself may change
        /// any of them.
        /// </summary>
        private readonly Dictionary<string, object> _savedSettings = Settings.Default.Properties.Cast<SettingsProperty>().ToDictionary(p => p.Name, p => Settings.Default[p.Name]);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MainWindowTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _warnings = new List<string>();
        /// <summary>
        /// Set by a test before it opens a dialog; the timer takes it and clears it, so each
        /// assignment serves one dialog only.
        /// </summary>
        private Action<Form> _useDialog;

        public MainWindowTests()
        {
            Directory.CreateDirectory(_folder);
            // A first run: no trial state and no recent folders.
            File.Delete(Constants.TRIAL_FILE_PATH);
            File.Delete(UserFiles[2]);
            Settings.Default.NeedUpgrade = false;
        }

        public void Dispose()
        {
            foreach (var setting in _savedSettings)
                Settings.Default[setting.Key] = setting.Value;
            // Saved because the window may have written changed values to disk during the test.
            Settings.Default.Save();
            foreach (var file in _savedFiles)
            {
                if (file.Value == null) File.Delete(file.Key);
                else File.WriteAllBytes(file.Key, file.Value);
            }
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// One UI thread for every test, as the program has: Mono's Windows Forms hands the
        /// awaited searches back through the first UI thread it saw.
        /// </summary>
        private static readonly Control UiThread = StartUiThread();

        /// <summary>
        /// Creates a control on a new STA thread so that its handle belongs to that thread, then
        /// keeps the thread pumping messages with Application.Run.
        /// </summary>
        private static Control StartUiThread()
        {
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                // The handle must exist before Invoke can marshal calls onto this thread.
                control.CreateControl();
                ready.Set();
                // Application.Run with no form keeps looping; IsBackground lets the test process
                // exit without stopping this thread.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits until the handle exists, so the first Invoke cannot run ahead of it.
            ready.WaitOne();
            return control;
        }

        /// <summary>
        /// Runs the window as Program.Main does, on the UI thread.
        /// </summary>
        private void RunForm(Action<Form1> scenario)
        {
            Exception error = null;
            // Invoke blocks the test thread until the scenario has finished on the UI thread.
            UiThread.Invoke((Action)(() =>
            {
                // A warning is a modal message box: a timer, which ticks inside its loop too,
                // keeps its text and closes it.
                using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    closer.Tick += (s, e) =>
                    {
                        // Message boxes are found by their type name, and their text is read from
                        // a private field by reflection before they are closed.
                        foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            _warnings.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            box.Close();
                        }
                        // Another dialog is handed to the test once, after the tick, so that a
                        // message box it opens is closed by the next one.
                        var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name != "MessageBoxForm");
                        var useDialog = _useDialog;
                        if (dialog != null && useDialog != null)
                        {
                            // Cleared before the dialog is used, so the next tick does not hand
                            // the same action on again.
                            _useDialog = null;
                            // BeginInvoke queues the action, so it runs after this tick returns,
                            // inside the dialog's own modal loop.
                            dialog.BeginInvoke(useDialog, dialog);
                        }
                    };
                    closer.Start();
                    try
                    {
                        using (var form = new Form1())
                        {
                            form.Show();
                            // The home page is in the browser once main-title appears, and
                            // scenarios start only then.
                            PumpUntil(() => Page(form).Contains("main-title"));
                            scenario(form);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Kept here and rethrown on the test thread once Invoke has returned and
                        // the timer has been disposed.
                        error = ex;
                    }
                }
            }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private void PumpUntil(Func<bool> condition)
        {
            // Allows 60 seconds; past that the wait fails with every warning so far and the main
            // page in its message.
            var end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The window did not get there in time: " + string.Join(" | ", _warnings) + " | " + Page(Form1.mainForm));
                // This runs on the UI thread, so it must pump messages itself; the awaited work
                // and the browser loads move forward only here.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static T Get<T>(Form1 form, string name)
        {
            // Reads a private instance field of Form1 by name; with a wrong name GetField returns
            // null and the call throws.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first: each control comes before its descendants, so controls nested inside a
            // dialog are found too.
            return parent.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        /// <summary>
        /// Answers the next open or save dialog with this path.
        /// </summary>
        private void ChooseFile(string path)
        {
            _useDialog = dialog =>
            {
                // The file-name box is the editable plain ComboBox, matched by exact type so that
                // derived combo boxes are skipped.
                All(dialog).OfType<ComboBox>().First(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                // Button labels may hold an & for the access key, so it is removed before
                // comparing.
                All(dialog).OfType<Button>().First(x => x.Text.Replace("&", "") == "Open" || x.Text.Replace("&", "") == "Save").PerformClick();
            };
        }

        private static string Page(Form1 form, string browser = "webBrowser1")
        {
            // Empty until the browser has a document and a body, so waits can poll it from the
            // start.
            return Get<WebBrowser>(form, browser).Document?.Body?.InnerHtml ?? "";
        }

        private void Search(Form1 form, string words)
        {
            Get<TextBox>(form, "textBoxSearch").Text = words;
            // Counted first, so the wait ends when the searching notice is gone or a new warning
            // has been recorded.
            var warnings = _warnings.Count;
            Get<Button>(form, "buttonSearch").PerformClick();
            PumpUntil(() => !Page(form).Contains("Searching in ") || _warnings.Count > warnings);
        }

        private void ReadFolder(Form1 form, Action start)
        {
            var loading = Get<Managers.FileLoadingManager>(form, "fileLoadingManager");
            start();
            // Waits for the load to end and for its 100% to be shown.
            PumpUntil(() => !loading.IsFileLoadingInProgress() && Page(form).Contains("100%"));
        }

        [Fact]
        public void StartShowsTheHomePageInTheTrialMode()
        {
            // A stored token that is not signed by the vendor's key does not make it Pro.
            Settings.Default.LicenseToken = global::LicenseTests.ForgedToken;
            RunForm(form =>
            {
                Assert.Contains("Welcome to TormeRa 7.4", Page(form));
                Assert.Contains("Trial: 7 days left", Page(form));
                // appLicense 1 goes together with the trial mode shown on the page.
                Assert.Equal(("TormeRa 7.4", 1), (form.Text, form.appLicense));

                // The home page's trial link opens the help at the trial's section.
                Get<WebBrowser>(form, "webBrowser1").Navigate("about:helpsection|section7_3");
                // The form handled the about: link and replaced the page with the help, anchored
                // at the requested section.
                Assert.Contains("id='section7_3'", Page(form));
            });
        }
        [Fact]
        public void AFolderOfEveryTypeIsReadAndEachWordFoundAndShownInItsContext()
        {
            // Each row holds, at [0], the file name that ReadersTests.Make writes and, at [1], a
            // word searched for in it.
            var types = ReadersTests.Types.ToList();
            foreach (var type in types)
                ReadersTests.Make(_folder, (string)type[0]);
            RunForm(form =>
            {
                form.selectedFolderPath = _folder;
                ReadFolder(form, form.LoadFilesFromFolder);
                Assert.Contains(types.Count + " files read", Page(form));

                foreach (var type in types)
                {
                    Search(form, (string)type[1]);
                    // Each search replaces searchResult, and the file of this type must be among
                    // its keys.
                    Assert.Contains(Path.Combine(_folder, (string)type[0]), form.searchResult.Keys);
                }
                var resultsPage = Page(form);
                var path = form.searchResult.Keys.First();
                // about:show|path|index opens the file's text in webBrowser2 at result 0, with the
                // path URL-encoded as the page writes it.
                Get<WebBrowser>(form, "webBrowser1").Navigate("about:show|" + HttpUtility.UrlEncode(path) + "|0");
                // Either quote style around the anchor id counts.
                PumpUntil(() => Page(form, "webBrowser2").Contains("id=\"point1\"") || Page(form, "webBrowser2").Contains("id='point1'"));
                Assert.Contains("highlight", Page(form, "webBrowser2"));

                form.toolStripButtonBack.PerformClick();
                // Back leaves the results page. Forward brings it back, possibly with more HTML
                // after it, so only its start is compared.
                Assert.NotEqual(resultsPage, Page(form));
                form.toolStripButtonForward.PerformClick();
                Assert.StartsWith(resultsPage, Page(form));
            });
        }

        [Fact]
        public void AFolderReadOnceIsReadBackFromTheCacheUntilReloaded()
        {
            var file = Path.Combine(_folder, "a.txt");
            File.WriteAllText(file, "first version");
            // A folder named like a javascript project is read through its link all the same.
            var other = Path.Combine(_folder, "javascript");
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "b.txt"), "other folder");
            // With subfolders off, reading _folder does not take in the javascript folder, so the
            // two stay separate recent folders.
            Settings.Default.checkBoxIncludeSubfolders = false;
            // Only one recent folder is kept, so reading a second one evicts the first.
            Settings.Default.foldersTextCount = 1;
            RunForm(form =>
            {
                var settingsManager = Get<Managers.SettingsManager>(form, "settingsManager");
                var browser = Get<WebBrowser>(form, "webBrowser1");
                form.selectedFolderPath = _folder;
                ReadFolder(form, form.LoadFilesFromFolder);
                // Changed on disk after the first read, while the cache still holds the first
                // version.
                File.WriteAllText(file, "second version");

                // The reload link reads from the cache, so only the first version is found.
                ReadFolder(form, () => browser.Navigate("about:reload|" + HttpUtility.UrlEncode(_folder)));
                Search(form, "first");
                Assert.Equal(new[] { file }, form.searchResult.Keys);

                // The toolbar's reload reads the disk again.
                Get<ToolStripButton>(form, "toolStripButtonReload").PerformClick();
                PumpUntil(() => Page(form).Contains("100%"));
                Search(form, "second");
                Assert.Equal(new[] { file }, form.searchResult.Keys);

                // Past foldersTextCount the oldest folder and its cache file go.
                var key = settingsManager.DicReadedFoldersIds.Single().Key;
                var cacheFile = Path.Combine(AppData, "TormeRa", key + ".cache");
                Assert.True(File.Exists(cacheFile));
                browser.Navigate("about:reload|" + HttpUtility.UrlEncode(other));
                // Waits until the new folder is registered, which happens once its read is done.
                PumpUntil(() => settingsManager.DicReadedFoldersIds.Values.Any(x => x.Item1 == other));
                Assert.Equal(new[] { other }, settingsManager.DicReadedFoldersIds.Values.Select(x => x.Item1));
                // The evicted folder's cache file is deleted together with its entry.
                Assert.False(File.Exists(cacheFile));
            });
            // The next start lists the folder read last under the recent folders.
            RunForm(form => Assert.Contains("reload|" + HttpUtility.UrlEncode(other), Page(form)));
        }

        [Fact]
        public void OptionsAreSavedAndClearTheRecentFolders()
        {
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "apple");
            RunForm(form =>
            {
                var settingsManager = Get<Managers.SettingsManager>(form, "settingsManager");
                form.selectedFolderPath = _folder;
                ReadFolder(form, form.LoadFilesFromFolder);
                var cacheFile = Path.Combine(AppData, "TormeRa", settingsManager.DicReadedFoldersIds.Single().Key + ".cache");
                // Runs inside the options dialog: Clear recent folders acts at once, its notice is
                // closed by the timer, and OK then saves.
                _useDialog = dialog =>
                {
                    All(dialog).OfType<CheckBox>().First(x => x.Text == "PDF").Checked = false;
                    All(dialog).OfType<Button>().First(x => x.Text == "Clear recent folders").PerformClick();
                    All(dialog).OfType<Button>().First(x => x.Text == "OK").PerformClick();
                };

                // The asserts below follow this call directly, so the options dialog has been
                // shown and closed by OK before it returns.
                Get<WebBrowser>(form, "webBrowser1").Navigate("about:options|");

                // The only message box in this test is the notice from the clear.
                Assert.Equal(new[] { "Done." }, _warnings);
                Assert.Empty(settingsManager.DicReadedFoldersIds);
                // Clearing the recent folders also deletes their cache files.
                Assert.False(File.Exists(cacheFile));
                Assert.False(Settings.Default.checkBoxPdf);
                // The page drawn afterwards has no recent-folder links left.
                Assert.DoesNotContain("reload|", Page(form));
            });
        }

        [Fact]
        public void SettingsHoldingTheirDefaultsAreSavedWithTheirValues()
        {
            // As on a new install: the separator holds its default, which nothing has set.
            Settings.Default.PropertyValues.Remove("separator");
            // A fresh value with nothing assigned reports the property's default.
            Settings.Default.PropertyValues.Add(new SettingsPropertyValue(Settings.Default.Properties["separator"]));
            Settings.Default.Save();
            // Reload reads the stored file back, so the default must have been written out with
            // its value.
            Settings.Default.Reload();
            Assert.Equal(",", Settings.Default.separator);
        }

        [Fact]
        public void DeletingTheSettingsAndSavedTextsKeepsAnEndedTrialEnded()
        {
            // Eight days ago, past the seven-day trial.
            var start = DateTime.UtcNow.AddDays(-8);
            // Writes the real state file for a start at that time.
            new Trial.TrialManager(Constants.TRIAL_FILE_PATH, () => start).Evaluate(false);
            File.WriteAllText(UserFiles[2], "recent folders");

            new Managers.SettingsManager(null).DeleteFileContents();

            Assert.False(File.Exists(UserFiles[2]));
            // The trial stays ended after the delete: a default TrialManager reads the real state
            // file and still answers Free.
            Assert.Equal(Trial.AppMode.Free, new Trial.TrialManager().Evaluate(false).Mode);
        }

        [Fact]
        public void SearchWarnsOfAShortQueryNoFolderAndTheIndex_SearchesImportedTerms_AndExports()
        {
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "An apple pie < 5 dollars.");
            File.WriteAllText(Path.Combine(_folder, "b.txt"), "A banana split.");
            RunForm(form =>
            {
                // A query that is too short, then a search with no folder chosen, give the first
                // two warnings.
                Search(form, "x");
                Search(form, "apple");
                form.selectedFolderPath = _folder;
                ReadFolder(form, form.LoadFilesFromFolder);

                // Imported terms, one a line: each is searched as one term, all of them or any of them.
                var terms = Path.Combine(_folder, "terms.csv");
                // Two lines give two terms, and apple pie stays one term with its space.
                File.WriteAllText(terms, "apple pie\nbanana\n");
                // With all terms, no file holds both apple pie and banana, so nothing is found;
                // with any term, each file matches one.
                foreach (var (anyWord, expected) in new[] { (false, ""), (true, "a.txt,b.txt") })
                {
                    Get<CheckBox>(form, "checkBoxAny").Checked = anyWord;
                    ChooseFile(terms);
                    Get<ToolStripMenuItem>(form, "importSearchTermsToolStripMenuItem").PerformClick();
                    PumpUntil(() => !Page(form).Contains("Searching in "));
                    Assert.Equal(expected, string.Join(",", form.searchResult.Keys.Select(Path.GetFileName).OrderBy(x => x)));
                }

                // The results export to CSV with the terms each file matched, and to text.
                var csv = Path.Combine(_folder, "results.csv");
                ChooseFile(csv);
                Get<ToolStripMenuItem>(form, "exportCsvToolStripMenuItem").PerformClick();
                // The path is written as a quoted CSV field, so a quote follows it.
                Assert.Contains(Path.Combine(_folder, "a.txt") + "\"", File.ReadAllText(csv));
                Assert.Contains("\"apple pie\"", File.ReadAllText(csv));
                var txt = Path.Combine(_folder, "results.txt");
                ChooseFile(txt);
                Get<ToolStripMenuItem>(form, "exportTxtToolStripMenuItem").PerformClick();
                Assert.StartsWith("2 files found in ", File.ReadAllLines(txt)[0]);
                Assert.Contains("b.txt", File.ReadAllText(txt));
                // The text export keeps the context as plain text, with the < not escaped.
                Assert.Contains("apple pie < 5 dollars.", File.ReadAllText(txt));

                // The Windows Search index is not there under Mono: the search warns and the folder is kept.
                Get<ComboBox>(form, "comboBoxSearchMode").SelectedIndex = 1;
                Search(form, "apple");
                // Waits until the index failure has been recorded as the fourth warning.
                PumpUntil(() => _warnings.Count == 4);
                // No half-made OLE DB connection is left for the finalizer, which would end the process.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The folder stays listed among the index folders after the failed query.
                Assert.Contains(_folder, Get<Managers.SettingsManager>(form, "settingsManager").DicWindowsIndexFoldersIds.Values.Select(x => x.Item1));
            });
            // Checked on the test thread after RunForm, against the whole warning list.
            Assert.Equal(new[] { "Please enter the words to search for.", "Please choose a folder first, or read a recent folder again." }, _warnings.Take(2));
            Assert.Equal("The Windows Search index could not be queried: The Windows Search index needs Windows.", _warnings[3]);
        }
    }
}
