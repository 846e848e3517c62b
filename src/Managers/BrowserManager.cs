/*
 * Drives two embedded WebBrowser controls. The first shows the main pages (home screen, generated
 * result HTML, a search progress bar) and keeps a back/forward history of them. The second shows
 * one result fragment inside the text of its file and scrolls to it. Pages are built as HTML
 * strings and are either loaded whole between the shared header and footer, or written into the
 * existing body so the page does not reload. Link clicks come back through the two navigation
 * handlers as action|data strings, which are sent on to the main form and then cancelled. The
 * progress counters only grow, so ResetProgressBar has to run before each new run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TormeRa.Localization;

namespace TormeRa.Managers
{
    public class BrowserManager
    {
        /// <summary>
        /// Number of characters of context given to TextFragmentWindow around a result fragment
        /// when the second browser shows it.
        /// </summary>
        private const int FragmentContextCharacters = 20000;

        private readonly WebBrowser _browser1;
        private readonly WebBrowser _browser2;
        private readonly Form1 _mainForm;
        private readonly HtmlLibrary _htmlLibrary;
        /// <summary>
        /// Holds page HTML, and _historyCounter indexes the entry on screen, with -1 meaning
        /// nothing has been recorded yet. Entries after the counter are forward pages, which are
        /// dropped when a new page is recorded.
        /// </summary>
        private readonly List<string> _historyList = new List<string>();
        /// <summary>
        /// Last body HTML set by ChangeHtml or ChangeHtmlWithoutHistory; AddHtml builds on it.
        /// </summary>
        private string _browserHtml;
        /// <summary>
        /// Vertical offset that HistoryDisplay restores; it starts at 0 and is set from outside
        /// through BrowserScrollTop.
        /// </summary>
        private int _browserScrollTop;
        private int _historyCounter = -1;
        /// <summary>
        /// Lets AddHtml redraw a full bar after it rewrites the body; set by ProgressBarCompleted
        /// and cleared by ResetProgressBar.
        /// </summary>
        private bool _isProgressBarCompleted;
        /// <summary>
        /// Moves in step with _progressPercent: each percent is 2 pixels of the 200-pixel fill.
        /// </summary>
        private int _progressWidth;
        private int _progressPercent;
        private readonly string _htmlHeader;
        private readonly string _htmlFooter;
        private readonly int _logAllHtml;
        private readonly Action<string> _logToFile;
        /// <summary>
        /// Becomes 1 after a navigation into the help page (a javascript: or about:helpsection|
        /// URL) and 0 after any other navigation; read through IsHelpSection.
        /// </summary>
        private int _isHelpSection;
        private readonly int _scalingLevel;
        private readonly int _iconSize;

        public BrowserManager(WebBrowser browser1, WebBrowser browser2, Form1 mainForm, HtmlLibrary htmlLibrary, Action<string> logToFile)
        {
            _browser1 = browser1;
            _browser2 = browser2;
            _mainForm = mainForm;
            _htmlLibrary = htmlLibrary;
            _logToFile = logToFile;
            // Header and footer are read once, and every full page load wraps its body between
            // them.
            _htmlHeader = _htmlLibrary.GetHtmlHeader();
            _htmlFooter = _htmlLibrary.htmlFooter;
            _browserScrollTop = 0;
            
            _scalingLevel = mainForm.scalingLevel;
            // Pixel size for GeneralIcons: scaling level 1 gives 16, levels 2 or 3 give 24, and
            // any other value gives 32.
            if (_scalingLevel == 1)
            {
                _iconSize = 16;

            }
            else if (_scalingLevel == 2 || _scalingLevel == 3)
            {
                _iconSize = 24;
            }
            else
            {
                _iconSize = 32;
            }
        }

        /// <summary>
        /// Shows a new main page in the first browser and records it as the newest history entry.
        /// When no document or body exists yet, the page is loaded whole through DocumentText and
        /// the method returns without touching history or _browserHtml. Otherwise only the body is
        /// replaced, which avoids a full reload.
        /// </summary>
        public void ChangeHtml(string html)
        {
            html = BuildMainHtml(html);

            var doc = _browser1.Document;
            if (doc == null || doc.Body == null)
            {
                _browser1.DocumentText = _htmlHeader + html + _htmlFooter;
                return;
            }

            // Scrolls to the top before the body is swapped, so the new page opens at its start.
            doc.Window.ScrollTo(0, 0);
            doc.Body.InnerHtml = html;
            // A new page after moving back discards the forward entries. Example: with three
            // entries and the counter at 0, indexes 1 and 2 are removed and the new page becomes
            // index 1.
            if (_historyCounter < _historyList.Count - 1)
            {
                _historyList.RemoveRange(_historyCounter + 1, _historyList.Count - _historyCounter - 1);
            }

            _historyList.Add(html);
            _historyCounter = _historyList.Count - 1;
            UpdateHistoryButtons();
            if (_logAllHtml == 1)
                _logToFile(html);
            _browserHtml = html;
        }

        /// <summary>
        /// Uses the same display path as ChangeHtml but leaves history and the Back/Forward buttons
        /// untouched. Unlike ChangeHtml, it also stores _browserHtml on the first full load.
        /// </summary>
        public void ChangeHtmlWithoutHistory(string html)
        {
            html = BuildMainHtml(html);

            var doc = _browser1.Document;
            if (doc == null || doc.Body == null)
            {
                _browser1.DocumentText = _htmlHeader + html + _htmlFooter;
                _browserHtml = html;
                return;
            }

            doc.Window.ScrollTo(0, 0);
            doc.Body.InnerHtml = html;
            _browserHtml = html;
            if (_logAllHtml == 1)
                _logToFile(html);
        }

        /// <summary>
        /// Prefixes the body with the opening tag of the 'main' div; no closing tag is appended
        /// here.
        /// </summary>
        private static string BuildMainHtml(string html)
        {
            return "<div class='main' id='main'>" + html;
        }

        /// <summary>
        /// HTML-escapes text for element content. '&amp;' is replaced first so the ampersands added
        /// by &amp;lt; and &amp;gt; are not escaped again: "a&lt;b&amp;c" becomes
        /// "a&amp;lt;b&amp;amp;c". Null or empty input comes back unchanged, and quotes are left as
        /// they are.
        /// </summary>
        private static string EncodeText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Appends markup by rewriting the whole body as _browserHtml plus the new part.
        /// _browserHtml itself is not updated, so each call starts again from the last ChangeHtml
        /// content. Expects an already loaded document with a body.
        /// </summary>
        public void AddHtml(string html)
        {
            string completeHtml = _browserHtml + html;
            var doc = _browser1.Document;
            doc.Body.InnerHtml = completeHtml;
            // Rewriting the body re-renders the progress markup at whatever width _browserHtml
            // holds, so a finished bar is set back to full width and 100%.
            if (_isProgressBarCompleted)
            {
                var progressFill = doc.GetElementById("progress-fill-id");
                var progressPercent = doc.GetElementById("progress-percent-id");
                if (progressFill != null && progressPercent != null)
                {
                    progressFill.Style = "width: 200px";
                    progressPercent.InnerHtml = "100%";
                }
            }
            if (_logAllHtml == 1)
                _logToFile(completeHtml);
        }

        /// <summary>
        /// Builds the home page from localized strings: a title with the version, licence status
        /// from trialResult, up to 20 recent folders, action links and footer links. It is loaded
        /// whole via DocumentText. Unlike ChangeHtml, its history entry stores the complete
        /// document including header and footer.
        /// </summary>
        public void DisplayHome(int appLicense, Dictionary<string, (string, int)> dicReadedFoldersIds, Trial.TrialEvaluationResult trialResult = null)
        {
            var newHtml = "<div class='main' id='main'>" +
                     "<div class='main-title'>" + 
                     string.Format(LocalizationManager.GetString("HomeWelcomeTitle"), Constants.APP_VERSION) + "</div>";
            
            // Display trial status
            if (trialResult != null && trialResult.Mode == Trial.AppMode.Trial)
            {
                var trialStatus = 
                    "<div class='subtitle-2'>" + LocalizationManager.GetString("HomeProVersion") + "</div>" +
                    "<div class='subtitle-3'>" + string.Format(LocalizationManager.GetString("HomeTrialActive"), trialResult.DaysRemaining) + "</div>" +
                    "<div class='subtitle-3'><a href='helpsection|section7_3'>" + LocalizationManager.GetString("HomeTrialDetails") + "</a></div>";
                newHtml += trialStatus;
            }
            else if (trialResult != null && trialResult.Mode == Trial.AppMode.Pro)
            {
                newHtml += "<div class='subtitle-2'>" + LocalizationManager.GetString("HomeProVersion") + "</div>";
            }
            else
            {
                // Free mode
                newHtml += "<div class='subtitle-2'>" + LocalizationManager.GetString("HomeFreeVersion") + "</div>";
                // Free mode covers a null trialResult as well as any mode other than Trial or Pro.
                // The ended notice appears only when ShowExpiredMessage is set.
                if (trialResult != null && trialResult.ShowExpiredMessage)
                {
                    newHtml += "<div class='subtitle-3'>" + LocalizationManager.GetString("HomeTrialEnded") + "</div>";
                }
            }
            
            newHtml += "<br><br>";
            
            newHtml +=
                     "<div class='section'>" + 
                     "<div class='subtitle'>" + LocalizationManager.GetString("HomeRecentFolders") + "</div>";
            string iconSearch = GetGeneralIcon("search");
            string iconHelp = GetGeneralIcon("help");
            string iconUpgrade = GetGeneralIcon("upgrade");
            string iconFolder = GetGeneralIcon("folder");
            string iconLanguage = GetGeneralIcon("language");

            // Reverse followed by Take(20) lists at most 20 entries, taken from the end of the
            // dictionary's enumeration order.
            foreach (var item in dicReadedFoldersIds.Reverse().Take(20))
            {
                var folderPath = item.Value.Item1;
                // Paths shorter than 3 characters are skipped.
                if (folderPath.Length >= 3)
                {
                    // The path is URL-encoded in the reload link and URL-decoded again by
                    // HandleNavigation; the visible text is HTML-escaped separately by EncodeText.
                    var encodedFolderPath = System.Web.HttpUtility.UrlEncode(folderPath);
                    newHtml += $"<div class='folder'><img style='vertical-align: middle' src='{iconFolder}'>&nbsp;&nbsp;<a class='folder' href='reload|{encodedFolderPath}'>{EncodeText(folderPath)}</a></div>";
                }
            }

            newHtml +=
                     "</div>";

            newHtml += "<br>" +
                     "<br>" +
                     "<div class='section'>" +
                     "<table>" +
                     "<tr>";
            newHtml +=
                "<td class='section-image'><img src='" + iconSearch + "'></td>" +
                "<td class='section-title'><a class='section' href='browse|'>" + LocalizationManager.GetString("HomeNewSearch") + "</a></td>" +
                "<td class='section-image'><img src='" + iconHelp + "'></td>" +
                "<td class='section-title'><a class='section' href='help|'>" + LocalizationManager.GetString("HomeHelp") + "</a></td>";
            // Show upgrade button for non-Pro users
            if (appLicense != 1 || (trialResult != null && trialResult.Mode == Trial.AppMode.Trial))
            {
                // The upgrade cell appears when the license value is not 1 or a trial is running;
                // trial users see the buy text, everyone else the upgrade text.
                string buttonText = trialResult != null && trialResult.Mode == Trial.AppMode.Trial 
                    ? LocalizationManager.GetString("HomeBuyProLicense") 
                    : LocalizationManager.GetString("HomeUpgradeToPro");
                newHtml +=
                    "<td class='section-image'><img src='" + iconUpgrade + "'></td>" +
                    "<td class='section-title'><a class='section' href='open|" + LocalizationManager.GetTormeRaUrl("/buy-now") + "'>" + buttonText + "</a></td>";
            }
            newHtml += "</tr>" +
                     "</table>";

            newHtml += "<br><br>\n            " +
                       "<a class='subsection' href='open|" + LocalizationManager.GetTormeRaUrl("/support") + "'>" + LocalizationManager.GetString("HomeContactSupport") + "</a>\n            " +
                       "<span class='separator'>|</span>\n            " +
                       "<a class='subsection' href='open|" + LocalizationManager.GetTormeRaUrl("/feedback") + "'>" + LocalizationManager.GetString("HomeShareFeedback") + "</a>\n            " +
                       "<span class='separator'>|</span>\n            " +
                       "<img class='subsection-icon' src='" + iconLanguage + "'><a class='subsection' href='options|'>" + LocalizationManager.GetString("HomeChangeLanguage") + "</a>\n            " +
                       "</div>";
            var html = _htmlHeader + newHtml + _htmlFooter;
            _browser1.DocumentText = html;
            // Lets the form process pending messages after the new document text is assigned.
            _mainForm.DoEvents();

            // add to history, dropping any forward entries first as ChangeHtml does
            _historyList.RemoveRange(_historyCounter + 1, _historyList.Count - _historyCounter - 1);
            // On the first page the counter is -1 and the list is empty, so the range above is
            // RemoveRange(0, 0), which removes nothing, and the home page becomes entry 0.
            _historyList.Add(html);
            _historyCounter = _historyList.Count - 1;
            UpdateHistoryButtons();
        }

        /// <summary>
        /// Returns an image src. This is a PNG data URI when GeneralIcons has the icon at
        /// _iconSize; otherwise it is the HtmlLibrary string for search, help or upgrade, or an
        /// empty string for other names such as folder or language.
        /// </summary>
        private string GetGeneralIcon(string iconName)
        {
            string result = GeneralIcons.GetIcon(iconName, _iconSize);
            if (result != null)
            {
                return "data:image/png;base64," + result;
            }
            else
            {
                // Fallback to old base64 strings if available
                switch (iconName)
                {
                    case "search":
                        return _htmlLibrary.iconSearch;
                    case "help":
                        return _htmlLibrary.iconHelp;
                    case "upgrade":
                        return _htmlLibrary.iconUpgrade;
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Shows one search result in the second browser: a title block with icon, file and folder
        /// links and modification date, then the surrounding text with the result highlighted and
        /// scrolled into view. fragmentIndex arrives as link text. A non-numeric or negative value,
        /// a file with no results, or an index past the file's results makes the method return with
        /// nothing changed.
        /// </summary>
        public void DisplayFragmentContext(string filePath, string fragmentIndex, string fileContent,
            Dictionary<string, List<string>> searchResult, Dictionary<string, List<SearchResultLocation>> resultLocations, SearchText classSearchText)
        {
            if (!int.TryParse(fragmentIndex, out var index) || index < 0 || searchResult == null || !searchResult.ContainsKey(filePath) || searchResult[filePath].Count <= index)
                return;

            string result = searchResult[filePath][index];
            SearchResultLocation resultLocation = null;
            // Locations are optional. When one exists for the same index and carries a fragment
            // position, the window is built around that exact position and length; otherwise
            // TextFragmentWindow.Create is given the result text to locate.
            if (resultLocations != null &&
                resultLocations.TryGetValue(filePath, out List<SearchResultLocation> locationsForFile) &&
                index < locationsForFile.Count)
            {
                resultLocation = locationsForFile[index];
            }

            TextFragmentWindow fragmentWindow;
            int resultValueLength;
            if (resultLocation != null && resultLocation.HasFragmentLocation)
            {
                fragmentWindow = TextFragmentWindow.CreateAtPosition(
                    fileContent,
                    resultLocation.FragmentIndex,
                    resultLocation.FragmentLength,
                    FragmentContextCharacters);
                resultValueLength = resultLocation.FragmentLength;
            }
            else
            {
                fragmentWindow = TextFragmentWindow.Create(fileContent, result, FragmentContextCharacters);
                resultValueLength = result.Length;
            }
            var fileName = Path.GetFileName(filePath);
            var encodedFileName = System.Web.HttpUtility.UrlEncode(filePath);
            var fileExtension = Path.GetExtension(filePath).Replace(".", "");
            var lastWriteTime = File.GetLastWriteTime(filePath);
            // Month name, day, year and 24-hour time, formatted in the current UI culture.
            string modifiedDate = lastWriteTime.ToString("MMMM dd, yyyy H:mm", CultureInfo.CurrentUICulture);
            string fileIcon = classSearchText.GetFileIcon(fileExtension);

            string folderPath = Path.GetDirectoryName(filePath);
            var encodedFolderPath = System.Web.HttpUtility.UrlEncode(folderPath);
            // Both links carry URL-encoded paths in the open| action, which
            // HandleNavigationBrowser2 starts with the shell; the visible names are HTML-escaped.
            string fragmentTitle = "<table cellspacing=0 cellpadding=0 border=0>\r\n" +
                                          "                <tr>\r\n" +
                                          "                    <td class='file-icon'><img src='" + fileIcon + "'/></td>\r\n" +
                                          "                    <td><a class='subtitle-1' href='open|" + encodedFileName + "'>" + EncodeText(fileName) + "</a></td>\r\n" +
                                          "                </tr>\r\n" +
                                          "                <tr>\r\n" +
                                          "                    <td>&nbsp;</td>\r\n" +
                                          "                    <td class='file-path'><a class='file_path_link' href='open|" + encodedFolderPath + "'>" + EncodeText(folderPath) + "</a>, " + LocalizationManager.GetString("ResultsModifiedOn") + " " + modifiedDate + "</td>\n" +
                                          "                </tr>\r\n" +
                                          "                </table><br>";
            // Extract text before and after the result
            string transformedText;
            // The window text is cut at FragmentOffset and the result length into before, result
            // and after parts, each escaped separately so the inserted span is the only markup.
            // Example: "abcXYZdef" with offset 3 and length 3 gives "abc", "XYZ" and "def".
            if (fragmentWindow.FragmentFound)
            {
                string beforeResult = EncodeText(fragmentWindow.Text.Substring(0, fragmentWindow.FragmentOffset));
                string resultText = EncodeText(fragmentWindow.Text.Substring(fragmentWindow.FragmentOffset, resultValueLength));
                string afterResult = EncodeText(fragmentWindow.Text.Substring(fragmentWindow.FragmentOffset + resultValueLength));
                string transformedResult = classSearchText.ColorizeResult(resultText);

                // Build the modified text
                transformedText = beforeResult +
                                  "<span id='point1' class='fragment'>" + transformedResult + "</span>" +
                                  afterResult;
            }
            else
            {
                // When the fragment is not located, the miss is logged and the whole window text
                // is colorized and shown without a point1 marker.
                _logToFile("DisplayFragmentContext - result fragment was not found in " + filePath);
                transformedText = classSearchText.ColorizeResult(EncodeText(fragmentWindow.Text));
            }

            // Ellipses mark each side where the window stops short of the file's start or end.
            if (fragmentWindow.IsTruncatedAtStart)
            {
                transformedText = "..." + transformedText;
            }
            if (fragmentWindow.IsTruncatedAtEnd)
            {
                transformedText += "...";
            }

            // Display the final html in browser
            var browserText = transformedText.Replace("\n", "<br>");
            // Newlines were turned into <br> after escaping, so they show as line breaks inside
            // the fragment div.
            string contextHtml = "<div class='fragment-title'>" + fragmentTitle + "</div>\r\n            " +
                                 "<div class='main' id='main'>\r\n            " +
                                 "<div class='fragment-text'>" + browserText + "</div>\r\n            " +
                                 "</div>";
            string html = _htmlHeader + contextHtml + _htmlFooter;
            // Attached before DocumentText is set so the completion is not missed. After running
            // once on a completed document, it removes itself in finally, so repeated calls do not
            // stack handlers. It scrolls point1 into view and then 70 pixels higher, leaving room
            // above the highlight.
            WebBrowserDocumentCompletedEventHandler scrollHandler = null;
            scrollHandler = (s, e) =>
            {
                if (_browser2.ReadyState == WebBrowserReadyState.Complete)
                {
                    try
                    {
                        if (_browser2.Document != null)
                        {
                            var element = _browser2.Document.GetElementById("point1");
                            if (element != null)
                            {
                                element.ScrollIntoView(true);
                                _browser2.Document.Window.ScrollTo(0, element.OffsetRectangle.Top - 70);
                            }

                            _browser2.Document.Focus();
                        }
                    }
                    finally
                    {
                        _browser2.DocumentCompleted -= scrollHandler;
                    }
                }
            };

            _browser2.DocumentCompleted += scrollHandler;
            _browser2.DocumentText = html;
        }

        /// <summary>
        /// Advances the bar one percent and two pixels per call; the counts passed in only feed the
        /// counter text. Percent stops at 99 and width at 198 until ProgressBarCompleted sets 100%.
        /// Example: after 40 calls the bar is 80 px at 40%; from the 100th call on it stays at 198
        /// px and 99%.
        /// </summary>
        public void ProgressBarStep(int filesProcessedCount, int totalFiles)
        {
            _progressPercent += 1;
            _progressWidth += 2;
            if (_progressPercent > 99)
            {
                // if too many files, do not 100% until done
                _progressPercent = 99;
                _progressWidth = 198;
            }
            var doc = _browser1.Document;
            var progressFill = doc.GetElementById("progress-fill-id");
            var progressPercent = doc.GetElementById("progress-percent-id");
            var filesCounter = doc.GetElementById("files-counter");
            // If either bar element is missing nothing is written, though the counters above have
            // already advanced.
            if (progressFill == null || progressPercent == null)
            {
                return;
            }

            progressFill.Style = "width: " + _progressWidth + "px;";
            progressPercent.InnerHtml = _progressPercent + "%";
            if (filesCounter != null)
            {
                // Counts get group separators from the current UI culture, e.g. 12345 shows as
                // 12,345 in English.
                filesCounter.InnerHtml = string.Format(LocalizationManager.GetString("FilesCounterProcessed"), filesProcessedCount.ToString("N0", CultureInfo.CurrentUICulture), totalFiles.ToString("N0", CultureInfo.CurrentUICulture));
            }
        }

        /// <summary>
        /// Forces a full bar and shows totalFiles as both the processed and the total count. The
        /// flag keeps AddHtml redrawing the full bar until ResetProgressBar runs.
        /// </summary>
        public void ProgressBarCompleted(int totalFiles)
        {
            var doc = _browser1.Document;
            var progressFill = doc.GetElementById("progress-fill-id");
            var progressPercent = doc.GetElementById("progress-percent-id");
            var filesCounter = doc.GetElementById("files-counter");
            if (progressFill != null && progressPercent != null)
            {
                progressFill.Style = "width: 200px";
                progressPercent.InnerHtml = "100%";
            }
            if (filesCounter != null)
            {
                filesCounter.InnerHtml = string.Format(LocalizationManager.GetString("FilesCounterProcessed"), totalFiles.ToString("N0", CultureInfo.CurrentUICulture), totalFiles.ToString("N0", CultureInfo.CurrentUICulture));
            }
            _isProgressBarCompleted = true;
        }

        public void ResetProgressBar()
        {
            _progressWidth = 0;
            _progressPercent = 0;
            _isProgressBarCompleted = false;
        }

        /// <summary>
        /// When isHelpSection is 1, Back is handed to loadHelpPage instead of history. Otherwise it
        /// steps back one entry, unless it is already at the first.
        /// </summary>
        public void MoveBack(int isHelpSection, Action loadHelpPage)
        {
            if (isHelpSection == 1)
            {
                loadHelpPage();
            }
            else
            {
                if (_historyCounter > 0)
                {
                    _historyCounter--;
                    HistoryDisplay(_historyList[_historyCounter]);
                }
            }
        }

        public void MoveForward()
        {
            if (_historyCounter < _historyList.Count - 1)
            {
                _historyCounter++;
                HistoryDisplay(_historyList[_historyCounter]);
            }
        }

        /// <summary>
        /// Writes a history entry into the existing body instead of reloading, adds a trailing
        /// &lt;br&gt;, restores the saved scroll offset and refreshes the buttons.
        /// </summary>
        private void HistoryDisplay(string html)
        {
            _browser1.Document.Body.InnerHtml = html + "<br>";
            _browser1.Document.Window.ScrollTo(0, _browserScrollTop);
            UpdateHistoryButtons();
        }

        private void UpdateHistoryButtons()
        {
            // Back is enabled from the second entry on, and Forward whenever entries exist after
            // the current one.
            _mainForm.toolStripButtonBack.Enabled = _historyCounter > 0;
            _mainForm.toolStripButtonForward.Enabled = _historyCounter < _historyList.Count - 1;
        }

        /// <summary>
        /// Replaces the current entry with the live body, so later in-place changes such as AddHtml
        /// output reappear when the user returns to it. Does nothing while the counter is -1.
        /// </summary>
        public void UpdateHistoryAtCurrentPosition()
        {
            if (_historyCounter >= 0 && _historyCounter < _historyList.Count)
            {
                // Update current history item with current browser content
                var doc = _browser1.Document;
                _historyList[_historyCounter] = doc.Body.InnerHtml;
            }
        }

        /// <summary>
        /// Handles link clicks in the first browser. Relative hrefs arrive with an about: prefix
        /// and URL-encoded, and are decoded first. Any URL with a '|' is treated as action|data,
        /// dispatched, and its navigation cancelled, even when the action throws (the error is only
        /// logged). URLs without '|' and javascript: URLs navigate normally.
        /// </summary>
        public void HandleNavigation(WebBrowserNavigatingEventArgs eventArgs)
        {
            var hrefString = System.Web.HttpUtility.UrlDecode(eventArgs.Url.ToString());
            // A javascript: URL marks the help section and is left to navigate.
            if (hrefString.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                _isHelpSection = 1;
                return;
            }
            // Any other URL clears the help flag, and about:helpsection| then sets it again.
            _isHelpSection = 0;

            if (hrefString.StartsWith("about:helpsection|", StringComparison.OrdinalIgnoreCase))
            {
                _isHelpSection = 1;
            }

            if (!hrefString.Contains('|')) return;
            // Splits on every '|'. The show and showindex actions also read a third field, the
            // fragment index, from hrefArray[2].
            var hrefArray = hrefString.Split('|');

            var hrefAction = hrefArray[0];
            var hrefData = hrefArray[1];
            try
            {
                if (hrefAction == "about:open")
                {
                    // Hands the data to the shell, which opens a file, folder or web address.
                    System.Diagnostics.Process.Start(hrefData);
                }

                else if (hrefAction == "about:helpsection")
                {
                    string sectionId = hrefData;
                    _mainForm.ScrollHelpToSection(sectionId);
                }

                else if (hrefAction == "about:show")
                {
                    string fragmentIndex = hrefArray[2];
                    _mainForm.DisplayFragmentContext(hrefData, fragmentIndex);
                }
                else if (hrefAction == "about:showindex")
                {
                    string fragmentIndex = hrefArray[2];
                    _mainForm.DisplayFragmentContextFromIndex(hrefData, fragmentIndex);
                }
                else if (hrefAction == "about:function")
                {
                    if ("no-help-screen" == hrefArray[1])
                    {
                        // Turns off the help screen setting, saves it, and replaces the page with
                        // an empty main div.
                        Properties.Settings.Default["ShowHelpScreen"] = false;
                        Properties.Settings.Default.Save();
                        ChangeHtml("");
                    }
                }

                else if (hrefAction == "about:reload")
                {
                    // The decoded folder path from a recent-folder link becomes the selected
                    // folder before loading.
                    _mainForm.selectedFolderPath = hrefData;
                    _mainForm.LoadFilesFromFolder();
                }
                else if (hrefAction == "about:browse")
                {
                    _mainForm.OpenBrowseDialog();
                }
                else if (hrefAction == "about:options")
                {
                    _mainForm.OpenGeneralOptions();
                }
                else if (hrefAction == "about:help")
                {
                    _mainForm.LoadHelpPage();
                }
            }
            catch (Exception ex)
            {
                _logToFile("webBrowser1_Navigating - " + ex.Message);
            }

            eventArgs.Cancel = true;
        }

        /// <summary>
        /// Link handler for the fragment browser, which acts only on open|. The data
        /// indexing-options opens the Windows indexing control panel applet; any other data is
        /// started with the shell. Every piped URL is cancelled, and others navigate normally.
        /// </summary>
        public void HandleNavigationBrowser2(WebBrowserNavigatingEventArgs eventArgs)
        {
            var hrefString = System.Web.HttpUtility.UrlDecode(eventArgs.Url.ToString());
            if (!hrefString.Contains('|')) return;
            var hrefArray = hrefString.Split('|');

            var hrefAction = hrefArray[0];
            var hrefData = hrefArray[1];
            try
            {
                if (hrefAction == "about:open")
                {
                    if (hrefData == "indexing-options")
                    {
                        System.Diagnostics.Process.Start("control.exe", "srchadmin.dll");
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(hrefData);
                    }
                }
            }
            catch (Exception ex)
            {
                _logToFile("webBrowser2_Navigating - " + ex.Message);
            }

            eventArgs.Cancel = true;
        }

        /// <summary>
        /// Read-only view of the help flag set by HandleNavigation.
        /// </summary>
        public int IsHelpSection => _isHelpSection;

        /// <summary>
        /// Zoom, print and find send the browser's own keyboard shortcuts. Focus moves to the
        /// browser first so that SendKeys reaches it rather than another control.
        /// </summary>
        public void ZoomIn()
        {
            _browser1.Document.Body.Focus();
            SendKeys.Send("^{+}");
        }

        public void ZoomOut()
        {
            _browser1.Document.Body.Focus();
            SendKeys.Send("^{-}");
        }

        public void ShowFindDialog()
        {
            _browser1.Focus();
            SendKeys.Send("^f");
        }

        public void Print()
        {
            _browser1.Document.Body.Focus();
            SendKeys.Send("^{p}");
        }

        public void SelectAll()
        {
            // Runs the document's own command, so no focus change or keystroke is needed.
            _browser1.Document.ExecCommand("SelectAll", false, null);
        }

        public string BrowserHtml => _browserHtml;

        /// <summary>
        /// Scroll offset that HistoryDisplay restores; this class only reads it, and callers set
        /// it.
        /// </summary>
        public int BrowserScrollTop
        {
            get => _browserScrollTop;
            set => _browserScrollTop = value;
        }
    }
}
