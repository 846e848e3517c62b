using System.Collections.Generic;
using System.Windows.Forms;
using TormeRa.Managers;

namespace TormeRa
{
    // SKELETON: to be written (issue 3).
    public partial class Form1 : Form
    {
        public static Form1 mainForm;
        public int appLicense;
        public bool caseSensitive;
        public bool matchWord;
        public bool exactPhrase;
        public int rankOrder;
        public int scalingLevel = 1;
        public FileLoader fileLoader;
        public SearchManager searchManager;
        public Dictionary<string, List<string>> searchResult;
        public Dictionary<string, List<SearchResultLocation>> searchResultLocations;
        public string[] wordsArray;
        public string selectedFolderPath;
        public ToolStripButton toolStripButtonBack = new ToolStripButton();
        public ToolStripButton toolStripButtonForward = new ToolStripButton();

        public void DoEvents() { Application.DoEvents(); }
        public void ScrollHelpToSection(string sectionId) { }
        public void DisplayFragmentContext(string filePath, string fragmentIndex) { }
        public void DisplayFragmentContextFromIndex(string filePath, string fragmentIndex) { }
        public void LoadFilesFromFolder() { }
        public void OpenBrowseDialog() { }
        public void OpenGeneralOptions() { }
        public void LoadHelpPage() { }
    }
}
