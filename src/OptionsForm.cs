/*
 * Builds the options dialog as one scrolling, top-down panel. Every control starts from the
 * current value in Settings.Default. SaveSettings copies every value back and calls Save only when
 * OK is clicked. The file-type check boxes are built from the FileTypeSettings table and written
 * back by the same row index, so the table order, the _fileTypes array and the setting names must
 * stay in step. The two maintenance buttons act at once through SettingsManager and then show a
 * notice, and Cancel does not undo them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TormeRa.Localization;
using TormeRa.Managers;
using TormeRa.Properties;

namespace TormeRa
{
    /// <summary>
    /// The options dialog: the settings the program reads and the language, saved on OK, and the
    /// buttons that clear the recent folders or delete the settings and the saved texts.
    /// </summary>
    public class OptionsForm : Form
    {
        /// <summary>
        /// The file-type switches, by setting name and label.
        /// </summary>
        private static readonly string[,] FileTypeSettings =
        {
            { "checkBoxTxt", "Text and source files" }, { "checkBoxPdf", "PDF" }, { "checkBoxDoc", "Word 97-2003 (doc)" },
            { "checkBoxDocx", "Word (docx, docm)" }, { "checkBoxRtf", "RTF" }, { "checkBoxOdt", "OpenDocument text (odt)" },
            { "checkBoxXls", "Excel 97-2003 (xls)" }, { "checkBoxXlsx", "Excel (xlsx, xlsm)" }, { "checkBoxOds", "OpenDocument sheet (ods)" },
            { "checkBoxPpt", "PowerPoint 97-2003 (ppt)" }, { "checkBoxPptx", "PowerPoint (pptx)" }, { "checkBoxEmailFiles", "E-mail (eml, msg)" },
            { "checkBoxWpd", "WordPerfect (wpd)" }, { "checkBoxEpub", "EPUB" }, { "checkBoxAudio", "Audio tags" },
            { "checkBoxVideo", "Video tags" }, { "checkBoxImage", "Image metadata" },
        };

        private readonly SettingsManager _settingsManager;
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
        /// <summary>
        /// Holds one check box per table row, filled in the constructor; index i always pairs with
        /// FileTypeSettings row i.
        /// </summary>
        private readonly CheckBox[] _fileTypes = new CheckBox[FileTypeSettings.GetLength(0)];
        private readonly CheckBox _includeSubfolders = new CheckBox { AutoSize = true, Checked = Settings.Default.checkBoxIncludeSubfolders };
        private readonly CheckBox _searchFileNames = new CheckBox { AutoSize = true, Checked = Settings.Default.checkBoxSearchFileNames };
        /// <summary>
        /// Math.Max keeps a stored value below Minimum away from NumericUpDown, which rejects
        /// values outside its range: a stored 0 or -3 opens as 1.
        /// </summary>
        private readonly NumericUpDown _resultsPerFile = new NumericUpDown { Minimum = 1, Maximum = 1000, Value = Math.Max(1, Settings.Default.numericUpDownResultsPerFile) };
        private readonly TextBox _separator = new TextBox { Text = Settings.Default.separator, Width = 40 };
        private readonly CheckBox _quotes = new CheckBox { AutoSize = true, Checked = Settings.Default.checkBoxQuotes };
        /// <summary>
        /// Zero is allowed here, unlike the other counts, and a negative stored value opens as 0.
        /// </summary>
        private readonly NumericUpDown _foldersTextCount = new NumericUpDown { Minimum = 0, Maximum = 1000, Value = Math.Max(0, Settings.Default.foldersTextCount) };
        private readonly NumericUpDown _maxSizeAll = new NumericUpDown { Minimum = 1, Maximum = 100000, Value = Math.Max(1, Settings.Default.maxSizeAll) };
        /// <summary>
        /// Bound to the pairs from LocalizationManager.AvailableLanguages: the list shows each
        /// Value, and SelectedValue is the Key, which SaveSettings stores as the language.
        /// </summary>
        private readonly ComboBox _language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key" };

        public OptionsForm(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
            Text = LocalizationManager.GetString("OptionsTitle");
            Size = new System.Drawing.Size(460, 720);
            StartPosition = FormStartPosition.CenterParent;

            _panel.Controls.Add(new Label { AutoSize = true, Text = LocalizationManager.GetString("OptionsFileTypes") });
            for (var i = 0; i < _fileTypes.Length; i++)
            {
                // The unboxing cast needs the setting to hold a bool. The label comes straight
                // from the table rather than from LocalizationManager, which is why a test can
                // find the option by the text PDF.
                _fileTypes[i] = new CheckBox { AutoSize = true, Text = FileTypeSettings[i, 1], Checked = (bool)Settings.Default[FileTypeSettings[i, 0]] };
                _panel.Controls.Add(_fileTypes[i]);
            }
            _includeSubfolders.Text = LocalizationManager.GetString("OptionsIncludeSubfolders");
            _searchFileNames.Text = LocalizationManager.GetString("OptionsSearchFileNames");
            _quotes.Text = LocalizationManager.GetString("OptionsQuotes");
            _panel.Controls.Add(_includeSubfolders);
            _panel.Controls.Add(_searchFileNames);
            // AddLabelled appends a caption and then the control, so the order of these calls is
            // the order on screen.
            AddLabelled("OptionsResultsPerFile", _resultsPerFile);
            AddLabelled("OptionsSeparator", _separator);
            _panel.Controls.Add(_quotes);
            AddLabelled("OptionsRecentFolders", _foldersTextCount);
            AddLabelled("OptionsMaxSize", _maxSizeAll);
            _language.DataSource = LocalizationManager.AvailableLanguages.ToList();
            // Set after DataSource, because the key is looked up among the bound items.
            _language.SelectedValue = LocalizationManager.CurrentLanguage;
            AddLabelled("OptionsLanguage", _language);

            var clearRecentFolders = new Button { AutoSize = true, Text = LocalizationManager.GetString("OptionsClearRecentFolders") };
            // Acts at once and is not undone by Cancel; ShowDone then reports it over this dialog.
            clearRecentFolders.Click += (s, e) => { _settingsManager.ClearRecentFolders(); ShowDone(); };
            var deleteSettings = new Button { AutoSize = true, Text = LocalizationManager.GetString("OptionsDeleteSettings") };
            // The settings are deleted before the saved texts, and both happen at once, whether
            // the dialog later ends with OK or Cancel.
            deleteSettings.Click += (s, e) => { _settingsManager.DeleteSettings(); _settingsManager.DeleteFileContents(); ShowDone(); };
            // DialogResult makes this button close the dialog, but the Click handler still runs
            // within the same click, so the settings are saved before the dialog returns OK.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (s, e) => SaveSettings();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            _panel.Controls.AddRange(new Control[] { clearRecentFolders, deleteSettings, ok, cancel });
            // Enter triggers OK, which saves; Escape triggers Cancel, which closes without writing
            // to Settings.Default.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(_panel);
        }

        /// <summary>
        /// Adds the caption for labelKey from LocalizationManager, then the control, at the end of
        /// the flow panel.
        /// </summary>
        private void AddLabelled(string labelKey, Control control)
        {
            _panel.Controls.Add(new Label { AutoSize = true, Text = LocalizationManager.GetString(labelKey) });
            _panel.Controls.Add(control);
        }

        private void ShowDone()
        {
            // Uses the dialog's own title as the caption and this form as the owner, so the notice
            // appears over the options dialog.
            MessageBox.Show(this, LocalizationManager.GetString("OptionsDone"), Text);
        }

        /// <summary>
        /// Writes every control back to Settings.Default in one pass and persists them all with a
        /// single Save; a cancelled dialog never reaches this. The NumericUpDown decimals are cast
        /// to int.
        /// </summary>
        private void SaveSettings()
        {
            for (var i = 0; i < _fileTypes.Length; i++)
                Settings.Default[FileTypeSettings[i, 0]] = _fileTypes[i].Checked;
            Settings.Default.checkBoxIncludeSubfolders = _includeSubfolders.Checked;
            Settings.Default.checkBoxSearchFileNames = _searchFileNames.Checked;
            Settings.Default.numericUpDownResultsPerFile = (int)_resultsPerFile.Value;
            Settings.Default.separator = _separator.Text;
            Settings.Default.checkBoxQuotes = _quotes.Checked;
            Settings.Default.foldersTextCount = (int)_foldersTextCount.Value;
            Settings.Default.maxSizeAll = (int)_maxSizeAll.Value;
            Settings.Default.Language = (string)_language.SelectedValue;
            Settings.Default.Save();
        }
    }
}
