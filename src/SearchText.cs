using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using TormeRa.Localization;

namespace TormeRa
{
    /// <summary>
    /// The all-words search over the files that were read, and what its subclasses share: the
    /// timer, the file-type filter, the ranking and the results page.
    /// </summary>
    public class SearchText
    {
        protected Dictionary<string, List<string>> searchResult = new Dictionary<string, List<string>>();
        protected Dictionary<string, List<SearchResultLocation>> resultLocations = new Dictionary<string, List<SearchResultLocation>>();
        protected Dictionary<string, int> resultRank = new Dictionary<string, int>();
        protected IEnumerable<KeyValuePair<string, int>> resultRankSorted;
        protected string searchedWords;
        protected bool caseSensitive;
        protected bool matchWord;
        protected bool exactPhrase;
        protected string[] wordsArray;
        protected int searchedWordsCount;
        protected Dictionary<string, string> dicFiles;
        protected int maxIterationsFile = 100;
        protected int maxResultsWindowsIndex = 1000;
        protected string elapsedTime = "0";
        protected HtmlLibrary htmlLibrary = new HtmlLibrary();
        protected SearchOptions options;

        /// <summary>
        /// The last search's context lines by file, which the passage view of the Windows Search
        /// index results reads.
        /// </summary>
        public Dictionary<string, List<string>> SearchResult => searchResult;
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Finds the files that hold every word, in their text or, with SearchInFileNames, in their
        /// name. Imported keywords replace the typed words: each non-blank line is one term, spaces
        /// included, and every term must be found, as for typed words.
        /// </summary>
        public SearchExecutionResult Search(string searchedWords, List<FileData> files, bool areImportedKW, SearchOptions options, CancellationToken token)
        {
            StartTimer();
            searchResult.Clear();
            resultLocations.Clear();
            resultRank.Clear();
            this.options = options;
            this.searchedWords = searchedWords;
            caseSensitive = options.CaseSensitive;
            matchWord = options.MatchWord;
            exactPhrase = options.ExactPhrase;
            if (areImportedKW)
                wordsArray = options.LoadedKeywords.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).ToArray();
            else if (exactPhrase)
                wordsArray = new[] { searchedWords.Trim() };
            else
                wordsArray = searchedWords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            searchedWordsCount = wordsArray.Length;

            dicFiles = files.ToDictionary(f => f.FilePath, f => f.Text ?? "");
            ClearFileTypes(dicFiles);
            RegexOptions regexOptions = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
            Regex[] regexes = wordsArray.Select(w => new Regex(WordPattern(w), regexOptions)).ToArray();

            foreach (KeyValuePair<string, string> kvp in dicFiles)
            {
                token.ThrowIfCancellationRequested();
                string text = kvp.Value, fileName = Path.GetFileName(kvp.Key);
                if (regexes.Length == 0 || !regexes.All(r => r.IsMatch(text) || (options.SearchInFileNames && r.IsMatch(fileName))))
                    continue;

                // The sentences are cut as in SearchTextAnyKW: Excel files by line, other files at
                // the delimiters, at most maxIterationsFile hits per word, each sentence once.
                string extension = Path.GetExtension(kvp.Key).ToLowerInvariant();
                char[] splitRange = extension == ".xls" || extension == ".xlsx" || extension == ".xlsm"
                    ? new[] { '\n' } : new[] { '.', '!', '?', '\n', '\t' };
                var lines = new List<string>();
                var indexofMet = new List<int>();
                int hits = 0;
                foreach (Regex regex in regexes)
                {
                    hits += regex.Matches(text).Count;
                    int startIndex = 0;
                    for (int j = 0; j < maxIterationsFile; j++)
                    {
                        Match match = regex.Match(text, startIndex);
                        if (!match.Success)
                            break;
                        int lastLocation = text.LastIndexOfAny(splitRange, match.Index);
                        if (indexofMet.Contains(lastLocation))
                        {
                            startIndex = match.Index + 1;
                            continue;
                        }
                        indexofMet.Add(lastLocation);
                        int endLocation = text.IndexOfAny(splitRange, match.Index);
                        if (endLocation < 0)
                            endLocation = text.Length - 1;
                        startIndex = endLocation;
                        lines.Add(StripHTML(text.Substring(lastLocation + 1, endLocation - lastLocation)).Trim());
                        AddLocation(kvp.Key, text, lastLocation + 1, endLocation - lastLocation);
                    }
                }
                // A file found by its name alone shows its path as its one line, with no location.
                if (lines.Count == 0)
                    lines.Add(kvp.Key);
                searchResult[kvp.Key] = lines;
                resultRank[kvp.Key] = hits;
            }

            CheckRank();
            StopTimer();
            return CreateExecutionResult(GenerateResult());
        }

        protected void StartTimer()
        {
            stopwatch.Restart();
        }

        /// <summary>
        /// Sets elapsedTime as seconds ("0.42"), or as m:ss from one minute on; a ':' tells the
        /// page to show minutes.
        /// </summary>
        protected void StopTimer()
        {
            stopwatch.Stop();
            TimeSpan elapsed = stopwatch.Elapsed;
            elapsedTime = elapsed.TotalMinutes >= 1
                ? (int)elapsed.TotalMinutes + ":" + elapsed.Seconds.ToString("00")
                : elapsed.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops the files whose type is switched off now, though they were read when it was on.
        /// </summary>
        protected void ClearFileTypes(Dictionary<string, string> files)
        {
            foreach (string path in files.Keys.Where(p => !options.FileEnumerationOptions.IsFileTypeIncluded(p)).ToList())
                files.Remove(path);
        }

        protected string StripHTML(string text)
        {
            return Regex.Replace(text, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Orders the results by options.RankOrder: 0 by relevance (the hits the search stored in
        /// resultRank, else the number of lines), 1 by date, newest first, 2 by file name.
        /// </summary>
        protected void CheckRank()
        {
            foreach (string path in searchResult.Keys)
            {
                if (options.RankOrder == 1)
                    resultRank[path] = ConvertToUnixTimestamp(File.GetLastWriteTime(path));
                else if (!resultRank.ContainsKey(path))
                    resultRank[path] = searchResult[path].Count;
            }
            resultRankSorted = options.RankOrder == 2
                ? resultRank.OrderBy(x => Path.GetFileName(x.Key), StringComparer.CurrentCultureIgnoreCase)
                : resultRank.OrderByDescending(x => x.Value);
        }

        /// <summary>
        /// The results page: the count and time header, then each file in rank order with its
        /// links and up to options.ResultsPerFile lines as show|path|index links.
        /// </summary>
        protected string GenerateResult()
        {
            var html = new StringBuilder();
            if (searchResult.Count == 0)
            {
                html.Append(LocalizationManager.GetString("ResultsNoResultsHtml"));
            }
            else
            {
                string timeUnit = LocalizationManager.GetString(elapsedTime.Contains(":") ? "TimeMinutes" : "TimeSeconds");
                html.Append(string.Format(LocalizationManager.GetString("ResultsFoundHtml"),
                    searchResult.Count.ToString("N0", CultureInfo.CurrentUICulture), elapsedTime, timeUnit));
                foreach (KeyValuePair<string, int> entry in resultRankSorted)
                {
                    string path = entry.Key, folder = Path.GetDirectoryName(path);
                    string encodedPath = HttpUtility.UrlEncode(path);
                    html.Append("<table cellspacing=0 cellpadding=0 border=0><tr><td class='file-icon'><img src='")
                        .Append(GetFileIcon(Path.GetExtension(path).Replace(".", ""))).Append("'/></td><td><a href='open|")
                        .Append(encodedPath).Append("'>").Append(HttpUtility.HtmlEncode(Path.GetFileName(path)))
                        .Append("</a></td></tr><tr><td>&nbsp;</td><td class='file-path'><a class='file_path_link' href='open|")
                        .Append(HttpUtility.UrlEncode(folder)).Append("'>").Append(HttpUtility.HtmlEncode(folder)).Append("</a>, ")
                        .Append(LocalizationManager.GetString("ResultsModifiedOn")).Append(" ")
                        .Append(File.GetLastWriteTime(path).ToString("MMMM dd, yyyy H:mm", CultureInfo.CurrentUICulture))
                        .Append("</td></tr></table>");
                    int index = 0;
                    foreach (string line in searchResult[path].Take(options.ResultsPerFile))
                    {
                        html.Append("<div class='fragment'><img src='").Append(htmlLibrary.arrow).Append("'/>&nbsp;<a href='show|")
                            .Append(encodedPath).Append("|").Append(index++).Append("' class='fragment-link'>")
                            .Append(ColorizeResult(HttpUtility.HtmlEncode(line))).Append("</a></div>");
                    }
                    html.Append("<br>");
                }
            }
            if (options.IsFreeVersionLimitReached)
                html.Append(htmlLibrary.trialSearchMessage);
            return html.ToString();
        }

        /// <summary>
        /// Shows a results page in the main window; the search runs off the UI thread.
        /// </summary>
        protected void DisplayResult(string html)
        {
            Form1 form = Form1.mainForm;
            Action show = () => form.searchManager.ShowSearchResult(html);
            if (form.InvokeRequired)
                form.Invoke(show);
            else
                show();
        }

        protected int ConvertToUnixTimestamp(DateTime date)
        {
            return (int)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public string GetFileIcon(string extension)
        {
            return "data:image/png;base64," + GeneralIcons.GetIcon("file", 16);
        }

        /// <summary>
        /// Wraps each searched word in a highlight span, in one pass so that a word cannot match
        /// inside a span added for another; the longest word wins where two overlap.
        /// </summary>
        public string ColorizeResult(string text)
        {
            string[] words = (wordsArray ?? new string[0]).Where(w => w.Length > 0).OrderByDescending(w => w.Length).ToArray();
            if (words.Length == 0)
                return text;
            return Regex.Replace(text, string.Join("|", words.Select(WordPattern)),
                m => "<span class='highlight'>" + m.Value + "</span>",
                caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Records where a cut sentence stands in its file's text, without the whitespace around
        /// it, so the passage view marks that line without searching for it again.
        /// </summary>
        protected void AddLocation(string path, string text, int start, int length)
        {
            while (length > 0 && char.IsWhiteSpace(text[start]))
            {
                start++;
                length--;
            }
            while (length > 0 && char.IsWhiteSpace(text[start + length - 1]))
                length--;
            if (!resultLocations.ContainsKey(path))
                resultLocations[path] = new List<SearchResultLocation>();
            resultLocations[path].Add(new SearchResultLocation { HasFragmentLocation = true, FragmentIndex = start, FragmentLength = length });
        }

        /// <summary>
        /// Copies the result dictionaries, because the next search clears these in place while
        /// the window still holds the previous results.
        /// </summary>
        protected SearchExecutionResult CreateExecutionResult(string html)
        {
            return new SearchExecutionResult
            {
                ResultHtml = html,
                SearchResult = new Dictionary<string, List<string>>(searchResult),
                ResultLocations = new Dictionary<string, List<SearchResultLocation>>(resultLocations),
                WordsArray = wordsArray
            };
        }

        private string WordPattern(string word)
        {
            return matchWord ? @"\b" + Regex.Escape(word) + @"\b" : Regex.Escape(word);
        }
    }
}
