/*
 * Checks a search request, runs it on a pool thread and stores the results both here and on the
 * main form. MakeSearch validates input and state, saves the words to settings and shows an
 * in-progress page. It then picks one of three searchers: the Windows Index one for searchMode 1,
 * otherwise the text searcher or the any-keyword searcher by checkBoxAnyChecked. Text searches
 * return a SearchExecutionResult, which ApplySearchExecutionResult renders and copies. Initialize
 * must be called before MakeSearch, and the option properties are read as each search starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TormeRa.Localization;
using TormeRa.Properties;

namespace TormeRa.Managers
{
    /// <summary>
    /// Manages search operations and results
    /// </summary>
    public class SearchManager
    {
        private readonly BrowserManager _browserManager;
        private CancellationTokenSource _searchCts;
        /// <summary>
        /// Allows one search at a time: MakeSearch, StopSearch and IsSearchInProgress all test this
        /// task.
        /// </summary>
        private Task _searchTask;
        private SearchText _classSearchText;
        private SearchWindowsIndex _classSearchWindowsIndex;
        private SearchTextEitherKW _classSearchTextEitherKW;

        public Dictionary<string, List<string>> SearchResult { get; private set; }
        public Dictionary<string, List<SearchResultLocation>> ResultLocations { get; private set; }
        public string[] WordsArray { get; private set; }
        /// <summary>
        /// Survives only imported-keyword searches; a typed search clears it.
        /// </summary>
        public List<string> LoadedKeywordsList { get; set; }

        public int RankOrder { get; set; }
        public bool CaseSensitive { get; set; }
        public bool MatchWord { get; set; }
        public bool ExactPhrase { get; set; }

        public SearchManager(BrowserManager browserManager)
        {
            _browserManager = browserManager;
            LoadedKeywordsList = new List<string>();
        }

        public void Initialize(SearchText classSearchText, SearchWindowsIndex classSearchWindowsIndex,
            SearchTextEitherKW classSearchTextEitherKW)
        {
            _classSearchText = classSearchText;
            _classSearchWindowsIndex = classSearchWindowsIndex;
            _classSearchTextEitherKW = classSearchTextEitherKW;
        }

        /// <summary>
        /// Returns true when the chosen search finishes, and false when it is refused, warned about
        /// or cancelled. Exceptions other than cancellation propagate to the caller. The bool
        /// returned by raiseWarningFunc is ignored.
        /// </summary>
        public async Task<bool> MakeSearch(string searchedWords, bool areImportedKW, string selectedFolderPath,
            List<FileData> dicFiles, int searchMode, bool checkBoxAnyChecked, Task fileLoadTask,
            Func<string, bool> raiseWarningFunc)
        {
            // Don't start a new search if one is already running
            if (_searchTask != null && !_searchTask.IsCompleted)
                return false;

            if (!areImportedKW)
            {
                // This runs before validation, so a typed search that then fails validation still
                // loses the imported list.
                LoadedKeywordsList.Clear();
            }

            // Allow a single bracket character through - it's a valid regex search term
            string[] regexChars = { "{", "}", "(", ")", "[", "]" };

            // Validate search words
            if (searchedWords.Length == 1)
            {
                // A one-character query passes only if it is one of the six bracket characters:
                // "a" warns, "(" goes on. Two or more characters always pass this check.
                if (!regexChars.Contains(searchedWords))
                {
                    raiseWarningFunc(LocalizationManager.GetString("WarningEnterSearchWords"));
                    return false;
                }
            }
            else if (searchedWords.Length < 2)
            {
                // Only an empty string reaches this branch; a null searchedWords throws at the
                // Length check above.
                raiseWarningFunc(LocalizationManager.GetString("WarningEnterSearchWords"));
                return false;
            }

            if (string.IsNullOrWhiteSpace(selectedFolderPath))
            {
                raiseWarningFunc(LocalizationManager.GetString("WarningChooseFolderOrReload"));
                return false;
            }

            // Windows Index mode needs only a folder; the other modes also need loaded files.
            if (searchMode != 1 && (dicFiles == null || dicFiles.Count == 0))
            {
                raiseWarningFunc(LocalizationManager.GetString("WarningChooseFolderOrReload"));
                return false;
            }

            if (fileLoadTask != null && !fileLoadTask.IsCompleted)
            {
                // A load still running blocks the search, even if dicFiles already holds some
                // files.
                raiseWarningFunc(LocalizationManager.GetString("WarningPleaseWaitFilesProcessed"));
                return false;
            }

            // Save search words (unless imported keywords)
            if (!areImportedKW)
            {
                // The words are saved before the search runs, so they are kept even if it is
                // cancelled or fails. Imported keywords blank the saved value instead.
                Settings.Default["LastSearchedWords"] = searchedWords;
                Settings.Default.Save();
            }
            else
            {
                Settings.Default["LastSearchedWords"] = "";
                Settings.Default.Save();
            }

            var html = string.Format(LocalizationManager.GetString("SearchInProgressHtml"), selectedFolderPath);
            _browserManager.ChangeHtmlWithoutHistory(html);

            _searchCts = new CancellationTokenSource();
            var token = _searchCts.Token;
            // The license is read once, here, before the pool thread starts.
            var appLicense = Form1.mainForm.appLicense;

            try
            {
                if (searchMode == 1)
                {
                    // Clear stale text-search data before starting the Windows Index query.
                    ResultLocations = null;
                    // Clearing both copies keeps an earlier text search's locations from sitting
                    // beside index results.
                    Form1.mainForm.searchResultLocations = null;
                    _searchTask = Task.Run(() =>
                    {
                        // This Search returns no value, so nothing is applied from it here.
                        _classSearchWindowsIndex.Search(selectedFolderPath, searchedWords, token, appLicense);
                    }, token);
                    await _searchTask;
                }
                else
                {
                    // The options are captured now, including a copy of LoadedKeywordsList, so
                    // later changes don't reach the running search.
                    var searchOptions = CreateSearchOptions();

                    SearchExecutionResult searchExecutionResult = null;
                    if (!checkBoxAnyChecked)
                    {
                        // Run blocking search on a Task.Run thread to avoid blocking the UI
                        _searchTask = Task.Run(() =>
                            _classSearchText.Search(searchedWords, dicFiles, areImportedKW, searchOptions, token), token);
                        // The cast holds because Task.Run with a value-returning lambda creates a
                        // Task<SearchExecutionResult>, which is kept in the plain Task field.
                        searchExecutionResult = await (Task<SearchExecutionResult>)_searchTask;
                    }
                    else
                    {
                        _searchTask = Task.Run(() =>
                            _classSearchTextEitherKW.SearchTextAnyKW(searchedWords, dicFiles, areImportedKW, searchOptions, token), token);
                        searchExecutionResult = await (Task<SearchExecutionResult>)_searchTask;
                    }

                    ApplySearchExecutionResult(searchExecutionResult);
                }

                // Cancellation surfaces from the await as OperationCanceledException
                // (TaskCanceledException derives from it), and the in-progress page stays shown.
                return true;
            }
            catch (OperationCanceledException)
            {
                // Search was cancelled - this is expected
                return false;
            }
        }

        public void ShowSearchResult(string resultHtml)
        {
            _browserManager.ChangeHtml(resultHtml);
        }

        /// <summary>
        /// Request stop the current search. The search task checks the token periodically.
        /// </summary>
        public void StopSearch()
        {
            if (_searchTask != null && !_searchTask.IsCompleted)
            {
                // Only signals the token. Unlike StopReadingFiles, it neither waits nor changes
                // the page.
                _searchCts?.Cancel();
            }
        }

        public bool IsSearchInProgress()
        {
            return _searchTask != null && !_searchTask.IsCompleted;
        }

        public void UpdateSearchResult(Dictionary<string, List<string>> searchResult, string[] wordsArray)
        {
            // Unlike ApplySearchExecutionResult, this updates only this class, leaving
            // ResultLocations and the main form's copies unchanged.
            SearchResult = searchResult;
            WordsArray = wordsArray;
        }

        public void ClearLoadedKeywords()
        {
            LoadedKeywordsList.Clear();
        }

        public void SetSearchParameters(int rankOrder, bool caseSensitive, bool matchWord, bool exactPhrase)
        {
            RankOrder = rankOrder;
            CaseSensitive = caseSensitive;
            MatchWord = matchWord;
            ExactPhrase = exactPhrase;
        }

        private SearchOptions CreateSearchOptions()
        {
            // Combines this class's four flags with settings and main-form values read at this
            // moment.
            return new SearchOptions
            {
                RankOrder = RankOrder,
                CaseSensitive = CaseSensitive,
                MatchWord = MatchWord,
                ExactPhrase = ExactPhrase,
                SearchInFileNames = Settings.Default.checkBoxSearchFileNames,
                IsFreeVersionLimitReached = Form1.mainForm.fileLoader.isFreeVersionLimitReached,
                ResultsPerFile = Settings.Default.numericUpDownResultsPerFile,
                ScalingLevel = Form1.mainForm.scalingLevel,
                FileEnumerationOptions = FileEnumerationOptionsFactory.CreateFromSettings(),
                LoadedKeywords = new List<string>(LoadedKeywordsList)
            };
        }

        private void ApplySearchExecutionResult(SearchExecutionResult searchExecutionResult)
        {
            // A null result changes nothing, so the in-progress page stays.
            if (searchExecutionResult == null)
                return;

            _browserManager.ChangeHtml(searchExecutionResult.ResultHtml);
            SearchResult = searchExecutionResult.SearchResult;
            ResultLocations = searchExecutionResult.ResultLocations;
            WordsArray = searchExecutionResult.WordsArray;
            // The same results go to Form1.mainForm, so both copies stay in step.
            Form1.mainForm.searchResult = searchExecutionResult.SearchResult;
            Form1.mainForm.searchResultLocations = searchExecutionResult.ResultLocations;
            Form1.mainForm.wordsArray = searchExecutionResult.WordsArray;
        }
    }
}
