/*
 * Holds the fixed HTML pieces the pages are built from: a header that opens the document and
 * carries the whole style sheet, a footer that closes it, and ready-made blocks for progress, file
 * limits, stopped reading, the ready message and the help page. A page is GetHtmlHeader, then any
 * of these blocks or other content, then htmlFooter, and every class name in the blocks refers to
 * a rule in that header. Most pieces are public fields set once when an instance is made, while
 * the two ready messages are properties rebuilt on each read. Links inside the blocks use an href
 * of a keyword, a bar and a value rather than a plain address.
 */
using TormeRa.Localization;

namespace TormeRa
{
    /// <summary>
    /// The fixed pieces of the pages: the header with its style sheet, the footer, the progress
    /// bar, the messages shown after a folder is read, the result arrows and the help page.
    /// </summary>
    public class HtmlLibrary
    {
        /// <summary>
        /// Every icon field below starts as this one embedded image, so a page can show an img for
        /// each icon with no file on disk. The fields are public and writable, so they can be given
        /// other images.
        /// </summary>
        private const string BlankImage = "data:image/png;base64," + GeneralIcons.BlankPng;

        public string htmlFooter = "</body></html>";

        /// <summary>
        /// The bar starts at zero width and the label at 0%. The ids progress-fill-id and
        /// progress-percent-id name the fill and the label, so updating progress means setting that
        /// element's width and that span's text, and each id should appear only once in a page.
        /// </summary>
        public string progressBar = "<div class='progress'><div class='progress-track'><div class='progress-fill' id='progress-fill-id' style='width: 0px'></div></div>" +
                                    "<span class='progress-percent' id='progress-percent-id'>0%</span></div>";

        public string arrow = BlankImage;
        public string iconSearch = BlankImage;
        public string iconHelp = BlankImage;
        public string iconUpgrade = BlankImage;

        /// <summary>
        /// Unlike the free-version text below, this one is fixed text with no upgrade link.
        /// </summary>
        public string maxFilesProVersion = "<div class='warning'>The program reads at most 10,000,000 files from one folder; the rest were not read.</div>";

        /// <summary>
        /// The upgrade address is built once, when the instance is created, for the language in
        /// effect at that moment. A later change of language does not rewrite this field or the two
        /// trial messages below.
        /// </summary>
        public string maxFilesFreeVersion = "<div class='warning'>The free version reads at most 1,000 files from one folder. " +
                                            "<a href='open|" + LocalizationManager.GetTormeRaUrl("/buy-now") + "'>Upgrade to Pro</a> to read them all.</div>";

        public string readingFilesStopped = "<div class='subtitle'>Reading the files was stopped. The files read so far are not searched; read the folder again to search it.</div>";

        public string trialSearchMessage = "<div class='warning'>The free version searched only the first 1,000 files of this folder. " +
                                           "<a href='open|" + LocalizationManager.GetTormeRaUrl("/buy-now") + "'>Upgrade to Pro</a> to search them all.</div>";

        /// <summary>
        /// The literal token TOTAL_FILES_FOUND stands where the count goes, so the text needs that
        /// token replaced before it is shown.
        /// </summary>
        public string trialSearchMessageWindowsIndex = "<div class='warning'>TOTAL_FILES_FOUND files were found; the free version shows the first 10. " +
                                                       "<a href='open|" + LocalizationManager.GetTormeRaUrl("/buy-now") + "'>Upgrade to Pro</a> to see them all.</div>";

        /// <summary>
        /// This is a property rather than a field, so QuickHelp reads the setting on every get, and
        /// a page built after the help is hidden no longer carries it.
        /// </summary>
        public string readyProVersion
        {
            get { return "<div class='subtitle'>Ready. Type your words in the search box and press Enter.</div>" + QuickHelp(); }
        }

        public string readyFreeVersion
        {
            // This is the same as the Pro text except for the free-version remark, and both append
            // the same quick help.
            get { return "<div class='subtitle'>Ready. Type your words in the search box and press Enter. (Free version)</div>" + QuickHelp(); }
        }

        /// <summary>
        /// A short help block under the ready message, until the user hides it.
        /// </summary>
        private static string QuickHelp()
        {
            // With ShowHelpScreen off the block is the empty string, which leaves only the ready
            // line.
            if (!Properties.Settings.Default.ShowHelpScreen)
                return "";
            // The last link's href, function|no-help-screen, is a keyword and a value rather than
            // an address. A click on it is the way the user switches this block off.
            return "<div class='quick-help'><div class='subtitle-3'>Quick help</div><ul>" +
                   "<li>Words separated by spaces must all be in a file; tick <b>Any word</b> to find files with any of them.</li>" +
                   "<li><b>Exact phrase</b> searches the whole text as one phrase; <b>Whole word</b> and <b>Case sensitive</b> make the match stricter.</li>" +
                   "<li>Click a result line to see it in its context below; click a file name to open it.</li>" +
                   "</ul><a href='function|no-help-screen'>Do not show this help again</a></div>";
        }

        /// <summary>
        /// Returns the doctype, the UTF-8 charset, the style sheet and the opening body tag, which
        /// htmlFooter closes. Every class used by the blocks in this class is defined here, so a
        /// class renamed in one place has to be renamed in the other.
        /// </summary>
        public string GetHtmlHeader()
        {
            return "<!DOCTYPE html><html><head><meta charset='utf-8'><style>" +
                   "body { font-family: 'Segoe UI', Arial, sans-serif; font-size: 14px; color: #222; margin: 12px; }" +
                   "a { color: #1a5fb4; text-decoration: none; } a:hover { text-decoration: underline; }" +
                   ".main-title { font-size: 22px; font-weight: bold; margin-bottom: 6px; }" +
                   ".subtitle { font-size: 16px; font-weight: bold; margin: 6px 0; }" +
                   ".subtitle-1 { font-size: 15px; font-weight: bold; }" +
                   ".subtitle-2 { font-size: 15px; color: #2a7d2a; }" +
                   ".subtitle-3 { font-size: 13px; color: #555; }" +
                   ".section { margin: 8px 0; } .section-image { padding-right: 6px; } .section-title { padding-right: 24px; font-size: 15px; }" +
                   ".folder { margin: 3px 0; } .subsection { font-size: 13px; } .subsection-icon { vertical-align: middle; margin-right: 4px; }" +
                   ".separator { color: #999; margin: 0 6px; }" +
                   ".file-icon { padding-right: 6px; } .file-path { font-size: 12px; color: #666; } .file_path_link { color: #666; }" +
                   ".fragment { margin: 2px 0 2px 26px; } .fragment-link { color: #222; }" +
                   ".fragment-title { margin-bottom: 8px; } .fragment-text { white-space: normal; line-height: 1.5; }" +
                   "span.fragment { background: #fff3b0; } .highlight { background: #ffe066; font-weight: bold; }" +
                   ".progress { margin: 8px 0; } .progress-track { display: inline-block; width: 200px; height: 12px; border: 1px solid #999; vertical-align: middle; }" +
                   ".progress-fill { height: 12px; background: #3b82f6; } .progress-percent { margin-left: 8px; }" +
                   ".warning { color: #a33; margin: 6px 0; } .quick-help { margin-top: 10px; padding: 6px 10px; border: 1px solid #ddd; }" +
                   ".help-section { margin: 16px 0; } .help-section h2 { font-size: 17px; } .help-section h3 { font-size: 15px; }" +
                   "</style></head><body>";
        }

        /// <summary>
        /// The help page's content for BrowserManager.ChangeHtml. Each section has an id that
        /// about:helpsection|id scrolls to.
        /// </summary>
        public string helpPage =
            "<div class='main-title'>Help</div>" +
            "<div class='help-section' id='section1'><h2>1. Reading a folder</h2>Click <b>Choose folder</b> (or <i>New search</i> on the home page) and pick a folder. " +
            "Every file of a type switched on in the options is read, with its subfolders when that option is on. A folder read once is kept and listed under " +
            "<i>Recent folders</i>; clicking it reads it back at once. <b>Reload</b> reads its files again.</div>" +
            "<div class='help-section' id='section2'><h2>2. Searching</h2>Type the words and press Enter. A file is found when it holds all the words; " +
            "<b>Any word</b> finds files with any of them, <b>Exact phrase</b> the words as one phrase, <b>Whole word</b> whole words only, " +
            "<b>Case sensitive</b> the exact case. <b>Rank</b> orders the files by relevance, date or name. <b>Import terms</b> searches for every line of a file.</div>" +
            "<div class='help-section' id='section3'><h2>3. Results</h2>Click a line to see it in its context in the lower pane; click a file or folder name to open it. " +
            "<b>Export TXT</b> saves the page's text, <b>Export CSV</b> one line per file with the terms it matched.</div>" +
            "<div class='help-section' id='section4'><h2>4. File types</h2>Text and source files, PDF, Word (doc, docx, docm, rtf, odt), Excel (xls, xlsx, xlsm, ods), " +
            "PowerPoint (ppt, pptx), e-mail (eml, msg), WordPerfect, EPUB, and the tags of audio, video and image files.</div>" +
            "<div class='help-section' id='section5'><h2>5. Windows Search index</h2>In the index mode the search asks the Windows Search service instead of reading the files; " +
            "it needs Windows with the service running.</div>" +
            "<div class='help-section' id='section6'><h2>6. Options</h2>The file types, subfolders, file names, results per file, the CSV separator, the number of recent folders, " +
            "the largest file read and the language. The options also clear the recent folders or delete all settings.</div>" +
            "<div class='help-section' id='section7'><h2>7. Versions and licence</h2>" +
            "<h3 id='section7_1'>7.1 Pro version</h3>The Pro version reads every file of a folder. Enter your key with <b>Licence key</b>." +
            "<h3 id='section7_2'>7.2 Free version</h3>The free version reads the first 1,000 files of a folder." +
            "<h3 id='section7_3'>7.3 Trial</h3>For 7 days from the first start the program works as the Pro version. After that it runs as the free version " +
            "until a licence key is entered.</div>";
    }
}
