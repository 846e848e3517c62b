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
        private static readonly string[] UserFiles =
        {
            Constants.TRIAL_FILE_PATH, Constants.LOG_FILE, AppData + @"\SeekFast\searchedTextFile.txt", AppData + @"\SeekFast\windowsIndexFolders.txt"
        };
        private readonly Dictionary<string, byte[]> _savedFiles = UserFiles.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
        private readonly Dictionary<string, object> _savedSettings = Settings.Default.Properties.Cast<SettingsProperty>().ToDictionary(p => p.Name, p => Settings.Default[p.Name]);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MainWindowTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _warnings = new List<string>();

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
            Settings.Default.Save();
            foreach (var file in _savedFiles)
            {
                if (file.Value == null) File.Delete(file.Key);
                else File.WriteAllBytes(file.Key, file.Value);
            }
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the window as Program.Main does, on a thread with the Windows Forms
        /// synchronization context, so the awaited searches come back to it.
        /// </summary>
        private void RunForm(Action<Form1> scenario)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    using (var form = new Form1())
                    {
                        form.Show();
                        PumpUntil(() => Page(form).Contains("main-title"));
                        scenario(form);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private void PumpUntil(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The window did not get there in time.");
                Application.DoEvents();
                // A warning is a modal message box: its text is kept and the box closed.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    _warnings.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
                Thread.Sleep(10);
            }
        }

        private static T Get<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static string Page(Form1 form, string browser = "webBrowser1")
        {
            return Get<WebBrowser>(form, browser).Document?.Body?.InnerHtml ?? "";
        }

        private void Search(Form1 form, string words)
        {
            var searchManager = form.searchManager;
            Get<TextBox>(form, "textBoxSearch").Text = words;
            var warnings = _warnings.Count;
            Get<Button>(form, "buttonSearch").PerformClick();
            PumpUntil(() => !searchManager.IsSearchInProgress() || _warnings.Count > warnings);
            Application.DoEvents();
        }

        private void ReadFolder(Form1 form, Action start)
        {
            var loading = Get<Managers.FileLoadingManager>(form, "fileLoadingManager");
            start();
            PumpUntil(() => !loading.IsFileLoadingInProgress() && Page(form).Contains("100%"));
        }

        [Fact]
        public void StartShowsTheHomePageInTheTrialMode()
        {
            RunForm(form =>
            {
                Assert.Contains("Welcome to TormeRa 7.4", Page(form));
                Assert.Contains("Trial: 7 days left", Page(form));
                Assert.Equal(("TormeRa 7.4", 1), (form.Text, form.appLicense));
            });
        }
    }
}
