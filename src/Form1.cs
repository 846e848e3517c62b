using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TormeRa.Localization;
using TormeRa.Managers;
using TormeRa.Properties;
using TormeRa.Readers;

namespace TormeRa
{
    /// <summary>
    /// The main window: it creates every manager and the readers, wires both browsers to the
    /// navigation handlers and gives each job a control. The upper browser shows the pages, the
    /// lower one a matched passage in its context.
    /// </summary>
    public partial class Form1 : Form
    {
        public static Form1 mainForm;

        /// <summary>
        /// 1 for the Pro version and the trial, 0 for the free version.
        /// </summary>
        public int appLicense;
        public bool caseSensitive;
        public bool matchWord;
        public bool exactPhrase;
        /// <summary>
        /// 0 relevance, 1 date, 2 name.
        /// </summary>
        public int rankOrder;
        /// <summary>
        /// 1 to 4 from the screen DPI (96, 120, 144, more); BrowserManager maps it to icon sizes.
        /// </summary>
        public int scalingLevel;
        public FileLoader fileLoader;
        public SearchManager searchManager;
        public Dictionary<string, List<string>> searchResult;
        public Dictionary<string, List<SearchResultLocation>> searchResultLocations;
        public string[] wordsArray;
        public string selectedFolderPath;

        private readonly SettingsManager settingsManager;
        private readonly HtmlLibrary htmlLibrary;
        private readonly BrowserManager browserManager;
        private readonly FileReaderFactory fileReaderFactory;
        private readonly LicenseManager licenseManager;
        private readonly FileLoadingManager fileLoadingManager;
        private readonly ExportManager exportManager;
        private readonly SearchText classSearchText;
        private readonly SearchWindowsIndex classSearchWindowsIndex;
        private readonly SearchTextEitherKW classSearchTextEitherKW;
        /// <summary>
        /// The search that made the results on screen, whose words colour the passage view.
        /// </summary>
        private SearchText lastSearchText;

        public Form1()
        {
            InitializeComponent();
            mainForm = this;
            using (var graphics = CreateGraphics())
            {
                scalingLevel = graphics.DpiX <= 96 ? 1 : graphics.DpiX <= 120 ? 2 : graphics.DpiX <= 144 ? 3 : 4;
            }

            settingsManager = new SettingsManager(this);
            settingsManager.Initialize();
            htmlLibrary = new HtmlLibrary();
            browserManager = new BrowserManager(webBrowser1, webBrowser2, this, htmlLibrary, settingsManager.LogToFile);
            fileReaderFactory = new FileReaderFactory((path, error) => settingsManager.LogToFile(path + " - " + error), settingsManager.LogToFile, Settings.Default.maxSizeAll);
            fileLoader = new FileLoader(settingsManager, fileReaderFactory);
            // The loader runs off the UI thread, so its reports are handed to the UI thread here.
            fileLoader.ProgressReported += (processed, total) => BeginInvoke((Action)(() => browserManager.ProgressBarStep(processed, total)));
            fileLoader.LoadCompleted += (filesCount, files, elapsedTime, maxFilesReached, folderPath, reload) => BeginInvoke((Action)(() =>
                fileLoadingManager.LoadFilesCompleted(filesCount, files, elapsedTime, maxFilesReached, folderPath, reload, appLicense, textBoxSearch)));

            licenseManager = new LicenseManager(this, fileLoader, settingsManager.LogFile);
            licenseManager.CheckLicense();
            appLicense = licenseManager.AppLicense;

            fileLoadingManager = new FileLoadingManager(fileLoader, browserManager, settingsManager, htmlLibrary);
            searchManager = new SearchManager(browserManager);
            classSearchText = new SearchText();
            classSearchWindowsIndex = new SearchWindowsIndex();
            classSearchTextEitherKW = new SearchTextEitherKW();
            searchManager.Initialize(classSearchText, classSearchWindowsIndex, classSearchTextEitherKW);
            exportManager = new ExportManager(webBrowser1);

            comboBoxRank.SelectedIndex = 0;
            comboBoxSearchMode.SelectedIndex = 0;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            settingsManager.RestoreFormPosition();
            browserManager.DisplayHome(appLicense, settingsManager.DicReadedFoldersIds, licenseManager.LastTrialResult);
            textBoxSearch.Text = Settings.Default.LastSearchedWords;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            settingsManager.SaveFormPosition();
        }

        private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            browserManager.HandleNavigation(e);
        }

        private void webBrowser2_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            browserManager.HandleNavigationBrowser2(e);
        }

        public void DoEvents()
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Scrolls the help page to a section, loading the page first when another page is shown
        /// (the home page links to the trial's section).
        /// </summary>
        public void ScrollHelpToSection(string sectionId)
        {
            if (webBrowser1.Document?.GetElementById(sectionId) == null)
                LoadHelpPage();
            webBrowser1.Document?.GetElementById(sectionId)?.ScrollIntoView(true);
        }

        /// <summary>
        /// Shows a result line of the files read in its context, from the file's loaded text.
        /// </summary>
        public void DisplayFragmentContext(string filePath, string fragmentIndex)
        {
            var file = fileLoadingManager.DicFiles.FirstOrDefault(x => x.FilePath == filePath);
            if (file == null || lastSearchText == null)
                return;
            browserManager.DisplayFragmentContext(filePath, fragmentIndex, file.Text, searchResult, searchResultLocations, lastSearchText);
        }

        /// <summary>
        /// Shows a result line of the Windows Search index in its context; the index holds no
        /// text, so the file is read through the readers.
        /// </summary>
        public void DisplayFragmentContextFromIndex(string filePath, string fragmentIndex)
        {
            var fileText = fileReaderFactory.ReadFile(filePath);
            if (fileText == null)
                return;
            browserManager.DisplayFragmentContext(filePath, fragmentIndex, fileText, classSearchWindowsIndex.SearchResult, null, classSearchWindowsIndex);
        }

        /// <summary>
        /// Reads the selected folder (from the cache when it was read before). In the Windows
        /// Search index mode the folder is only selected: the index is searched instead.
        /// </summary>
        public void LoadFilesFromFolder()
        {
            LoadFiles(false);
        }

        private void LoadFiles(bool reload)
        {
            if (string.IsNullOrWhiteSpace(selectedFolderPath) || comboBoxSearchMode.SelectedIndex == 1)
                return;
            fileLoadingManager.SelectedFolderPath = selectedFolderPath;
            fileLoadingManager.LoadFiles(reload);
        }

        public void OpenBrowseDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = LocalizationManager.GetString("BrowseFolderDescription") })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                selectedFolderPath = dialog.SelectedPath;
            }
            LoadFilesFromFolder();
        }

        public void OpenGeneralOptions()
        {
            using (var options = new OptionsForm(settingsManager))
            {
                if (options.ShowDialog(this) == DialogResult.OK)
                    browserManager.DisplayHome(appLicense, settingsManager.DicReadedFoldersIds, licenseManager.LastTrialResult);
            }
        }

        public void LoadHelpPage()
        {
            browserManager.ChangeHtml(htmlLibrary.helpPage);
        }

        private bool RaiseWarning(string text)
        {
            MessageBox.Show(this, text, LocalizationManager.GetString("WarningTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Takes the search options from their controls and runs the search; imported terms are
        /// searched from SearchManager.LoadedKeywordsList.
        /// </summary>
        private async Task Search(string searchedWords, bool areImportedKW)
        {
            var searchMode = comboBoxSearchMode.SelectedIndex;
            searchManager.SetSearchParameters(rankOrder, caseSensitive, matchWord, exactPhrase);
            if (searchMode == 1 && !string.IsNullOrWhiteSpace(selectedFolderPath))
                settingsManager.AddWindowsIndexFolderToHistory(selectedFolderPath);
            try
            {
                var searchText = searchMode == 1 ? classSearchWindowsIndex : checkBoxAny.Checked ? classSearchTextEitherKW : classSearchText;
                if (await searchManager.MakeSearch(searchedWords, areImportedKW, selectedFolderPath, fileLoadingManager.DicFiles,
                        searchMode, checkBoxAny.Checked, fileLoadingManager.GetFileLoadTask(), RaiseWarning))
                    lastSearchText = searchText;
            }
            catch (Exception ex)
            {
                // The Windows Search index needs its OLE DB provider, which only Windows has.
                settingsManager.LogToFile("Search failed - " + ex.Message);
                RaiseWarning(string.Format(LocalizationManager.GetString("IndexSearchFailed"), ex.Message));
            }
        }

        private async void buttonSearch_Click(object sender, EventArgs e)
        {
            await Search(textBoxSearch.Text, false);
        }

        private async void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            e.SuppressKeyPress = true;
            await Search(textBoxSearch.Text, false);
        }

        private void buttonStopSearch_Click(object sender, EventArgs e)
        {
            searchManager.StopSearch();
        }

        private void searchOption_Changed(object sender, EventArgs e)
        {
            caseSensitive = checkBoxCaseSensitive.Checked;
            matchWord = checkBoxMatchWord.Checked;
            exactPhrase = checkBoxExactPhrase.Checked;
            rankOrder = comboBoxRank.SelectedIndex;
        }

        private void toolStripButtonBack_Click(object sender, EventArgs e)
        {
            browserManager.MoveBack(browserManager.IsHelpSection, LoadHelpPage);
        }

        private void toolStripButtonForward_Click(object sender, EventArgs e)
        {
            browserManager.MoveForward();
        }

        private void toolStripButtonBrowse_Click(object sender, EventArgs e)
        {
            OpenBrowseDialog();
        }

        private void toolStripButtonReload_Click(object sender, EventArgs e)
        {
            LoadFiles(true);
        }

        private void toolStripButtonStopReading_Click(object sender, EventArgs e)
        {
            fileLoadingManager.StopReadingFiles();
        }

        private async void importSearchTermsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var terms = exportManager.ImportSearchTerms(false).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (terms.Count == 0)
                return;
            searchManager.LoadedKeywordsList = terms;
            // The any-word search reads the terms from the query, where a quoted term is one phrase.
            await Search(string.Join(" ", terms.Select(x => x.Contains(" ") ? "\"" + x + "\"" : x)), true);
        }

        private void exportTxtToolStripMenuItem_Click(object sender, EventArgs e)
        {
            exportManager.ExportToTxt();
        }

        private void exportCsvToolStripMenuItem_Click(object sender, EventArgs e)
        {
            exportManager.ExportToCsv(searchResult, wordsArray, caseSensitive, matchWord);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunBrowserCommand(() => browserManager.ZoomIn());
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunBrowserCommand(() => browserManager.ZoomOut());
        }

        private void findToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunBrowserCommand(() => browserManager.ShowFindDialog());
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunBrowserCommand(() => browserManager.Print());
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunBrowserCommand(() => browserManager.SelectAll());
        }

        /// <summary>
        /// Zoom, find, print and select all go to the browser engine; one that has no such command
        /// (Mono's has none) is logged instead of ending the program.
        /// </summary>
        private void RunBrowserCommand(Action command)
        {
            try
            {
                command();
            }
            catch (Exception ex)
            {
                settingsManager.LogToFile("Browser command failed - " + ex.Message);
            }
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenGeneralOptions();
        }

        private void helpPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadHelpPage();
        }

        /// <summary>
        /// Activates a licence key; each result code has its own message, and a wrong key is
        /// counted.
        /// </summary>
        private void licenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new LicenseKeyForm())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.LicenseKey))
                    return;
                var result = licenseManager.ActivateLicenseKey(dialog.LicenseKey.Trim());
                if (result == 1)
                {
                    licenseManager.LicenseKeyCompleted();
                    browserManager.DisplayHome(appLicense, settingsManager.DicReadedFoldersIds, licenseManager.LastTrialResult);
                }
                else if (result == 2)
                {
                    licenseManager.CounterWrongLicense++;
                }
                MessageBox.Show(this, LocalizationManager.GetString("LicenseResult" + result), LocalizationManager.GetString("LicenseKeyTitle"));
            }
        }
    }
}
