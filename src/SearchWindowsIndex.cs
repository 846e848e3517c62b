/*
 * Searches the Windows Search index over OLE DB for the words typed into the main form, inside one
 * folder, then filters, ranks and renders the hits as HTML. Search reads the option flags from the
 * main form and builds the CONTAINS, file-name and scope clauses. In free mode (license 0) it
 * first counts the total matches, then fetches the top rows with their AutoSummary snippets. It
 * re-checks each row against the case and whole-word options, scores it from the snippet and picks
 * the sentences to show. It leaves the inherited searchResult, resultRank and resultRankSorted
 * filled for GenerateResultWindowsIndex, which it calls last and which depends on that state and
 * on _totalResultsCount.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TormeRa.Localization;
using System.Text.RegularExpressions;

namespace TormeRa
{
    public class SearchWindowsIndex : SearchText
    {
        /// <summary>
        /// License level passed to Search; 0 selects the free-mode paths (total count, fetch limit
        /// 200, display cap 10, trial message).
        /// </summary>
        int _appLicense = 0;
        /// <summary>
        /// Holds the free-mode total: a positive count, 0 when unknown, or -10000 when the fallback
        /// count reached its cap of 10000 rows.
        /// </summary>
        int _totalResultsCount = 0;
        /// <summary>
        /// Most files GenerateResultWindowsIndex lists in free mode.
        /// </summary>
        const int FreeVersionMaxResults = 10;
        /// <summary>
        /// Value used for SELECT TOP in free mode instead of maxResultsWindowsIndex.
        /// </summary>
        const int FreeVersionFetchLimit = 200;

        /// <summary>
        /// Runs the whole search synchronously and ends by rendering HTML. Cancellation through
        /// token throws out of the fetch loop, and the using blocks dispose the reader and
        /// connection.
        /// </summary>
        public void Search(string folder, string searchedWords, CancellationToken token, int appLicense = 0)
        {
            // Both fields are reset on every call, because GenerateResultWindowsIndex reads them
            // to size the header and the trial notice.
            _appLicense = appLicense;
            _totalResultsCount = 0;
            StartTimer();
            searchResult.Clear();
            resultRank.Clear();
            this.searchedWords = searchedWords;

            // The three match options are copied from the main form at call time, so a change made
            // during a search does not affect it.
            this.caseSensitive = Form1.mainForm.caseSensitive;
            this.matchWord = Form1.mainForm.matchWord;
            this.exactPhrase = Form1.mainForm.exactPhrase;

            bool includeSubfolders = Properties.Settings.Default.checkBoxIncludeSubfolders;
            if (exactPhrase)
            {
                // An exact phrase stays one element with its spaces, so every later check and the
                // CONTAINS clause treat it as a single term.
                this.wordsArray = new string[] { searchedWords };
            }
            else
            {
                // Splits on single spaces only; RemoveEmptyEntries drops the empty pieces that
                // doubled spaces would leave.
                this.wordsArray = searchedWords.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The main form gets its own copy of the array, so later changes to either array do
            // not reach the other.
            Form1.mainForm.wordsArray = (string[])wordsArray.Clone();

            string whereClause = BuildContainsClause(wordsArray);
            bool searchFileNames = Properties.Settings.Default.checkBoxSearchFileNames;

            string searchClause;
            if (searchFileNames)
            {
                string fileNameClause = BuildFileNameClause(wordsArray);
                // With file-name search on, a row qualifies by content or by name, e.g.
                // (CONTAINS(...)) OR (System.FileName LIKE '%red%').
                searchClause = $"({whereClause}) OR ({fileNameClause})";
            }
            else
            {
                searchClause = whereClause;
            }

            // SCOPE limits results to the folder and everything below it; the folder text has its
            // single quotes doubled so it stays inside the literal.
            string scopeClause = $"SCOPE='file:{EscapeForSql(folder)}'";
            string folderDepthClause = "";

            // Without subfolders, an extra equality on the item's folder is added. Trailing
            // separators are trimmed first, so "C:\Docs\" is compared as "C:\Docs".
            if (!includeSubfolders)
            {
                string normalizedFolder = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                folderDepthClause = $" AND System.ItemFolderPathDisplay = '{EscapeForSql(normalizedFolder)}'";
            }

            // Keys compare case-insensitively, so two rows whose paths differ only in case
            // collapse into one entry, and the later row wins.
            Dictionary<string, (int rank, string autoSummary)> matchingFiles = new Dictionary<string, (int, string)>(StringComparer.OrdinalIgnoreCase);

            // Free mode fetches at most 200 rows. Any other license uses maxResultsWindowsIndex.
            int fetchLimit = (_appLicense == 0) ? FreeVersionFetchLimit : maxResultsWindowsIndex;

            // Under Mono even a failed OleDbConnection ends the process when it is finalized.
            if (Type.GetType("Mono.Runtime") != null) throw new PlatformNotSupportedException("The Windows Search index needs Windows.");
            // Search.CollatorDSO is the OLE DB provider of Windows Search; SYSTEMINDEX in the
            // queries below is the catalog it exposes.
            using (OleDbConnection conn = new OleDbConnection("Provider=Search.CollatorDSO;Extended Properties='Application=Windows'"))
            {
                conn.Open();

                // Get total count for free version
                if (_appLicense == 0)
                {
                    // The count query groups matches by System.Kind. Any failure falls through to
                    // a plain row count.
                    try
                    {
                        // Uses the same scope, depth and search clauses as the fetch query, so the
                        // count describes the same set of files.
                        string groupQuery = $@"
                        GROUP ON System.Kind AGGREGATE Count() 
                        OVER (
                            SELECT System.Kind
                            FROM SYSTEMINDEX
                            WHERE
                            {scopeClause}{folderDepthClause}
                            AND ({searchClause})
                        )";

                        using (OleDbCommand countCmd = new OleDbCommand(groupQuery, conn))
                        {
                            using (OleDbDataReader countReader = countCmd.ExecuteReader())
                            {
                                int totalCount = 0;
                                while (countReader.Read())
                                {
                                    // In each group row, the first int column is taken as that
                                    // group's count, and the counts are summed across groups.
                                    for (int i = 0; i < countReader.FieldCount; i++)
                                    {
                                        object val = countReader[i];
                                        if (val != null && val != DBNull.Value && val is int)
                                        {
                                            totalCount += (int)val;
                                            break;
                                        }
                                    }
                                }
                                _totalResultsCount = totalCount;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Fallback: just count the result set
                        try
                        {
                            // The fallback reads at most 10000 paths only to count them, so it
                            // never scans beyond that cap.
                            string countQuery = $@"
                            SELECT TOP 10000 System.ItemPathDisplay
                            FROM SYSTEMINDEX
                            WHERE
                            {scopeClause}{folderDepthClause}
                            AND ({searchClause})";
                            using (OleDbCommand fallbackCmd = new OleDbCommand(countQuery, conn))
                            {
                                using (OleDbDataReader fallbackReader = fallbackCmd.ExecuteReader())
                                {
                                    int count = 0;
                                    while (fallbackReader.Read())
                                    {
                                        count++;
                                    }
                                    // Reaching the cap stores -10000 so GenerateResultWindowsIndex
                                    // can show "10000+" instead of an exact number.
                                    _totalResultsCount = (count >= 10000) ? -10000 : count; // negative = capped sentinel
                                }
                            }
                        }
                        catch
                        {
                            // If both queries fail the total stays 0 (unknown), and after the
                            // fetch it is replaced by the number of rows fetched.
                            _totalResultsCount = 0;
                        }
                    }
                }

                // Rows come back ordered by the index's rank, highest first, and TOP keeps only
                // fetchLimit of them.
                string fileQuery = $@"
                SELECT TOP {fetchLimit}
                System.ItemPathDisplay,
                System.Search.Rank,
                System.Search.AutoSummary
                FROM SYSTEMINDEX
                WHERE
                {scopeClause}{folderDepthClause}
                AND ({searchClause})
                ORDER BY System.Search.Rank DESC";

                using (OleDbCommand cmd = new OleDbCommand(fileQuery, conn))
                {
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Cancellation is checked once per row, so a long result set can be
                            // abandoned between reads.
                            token.ThrowIfCancellationRequested();

                            string path = reader["System.ItemPathDisplay"] as string ?? "";
                            int windowsRank = (int)reader["System.Search.Rank"];
                            string autoSummary = "";

                            object autoSummaryObj = reader["System.Search.AutoSummary"];
                            if (autoSummaryObj != null && autoSummaryObj != DBNull.Value)
                            {
                                autoSummary = autoSummaryObj.ToString();
                            }

                            // Rows without a path are dropped, and a repeated path keeps the later
                            // row's rank and summary.
                            if (!string.IsNullOrEmpty(path))
                            {
                                matchingFiles[path] = (windowsRank, autoSummary);
                            }
                        }
                    }
                }
            }

            // If count wasn't available (fallback), use the results count
            if (_appLicense == 0 && _totalResultsCount == 0)
            {
                _totalResultsCount = matchingFiles.Count;
            }

            // Each fetched file is filtered here, gets a custom rank and gets the snippet
            // sentences that GenerateResultWindowsIndex will show.
            foreach (var kvp in matchingFiles)
            {
                string resultPath = kvp.Key;
                string autoSummary = kvp.Value.autoSummary;
                string fileName = Path.GetFileName(resultPath);
                bool fileNameMatches = false;

                if (searchFileNames)
                {
                    fileNameMatches = CheckFileNameMatch(fileName, wordsArray);
                }

                // With neither case-sensitive nor whole-word matching, the index match is accepted
                // as is. Otherwise every word must appear in the AutoSummary snippet under those
                // options, because the CONTAINS terms carry a prefix wildcard (red* also matches
                // "redo").
                bool contentMatches = true;
                if (caseSensitive || matchWord)
                {
                    contentMatches = CheckContentMatch(autoSummary, wordsArray);
                }

                // When neither option is set, contentMatches is already true, so every fetched row
                // is kept. With an option set, a row needs a content re-match or a file-name
                // match.
                if (contentMatches || fileNameMatches || (!caseSensitive && !matchWord && ((searchFileNames && fileNameMatches) || !string.IsNullOrEmpty(autoSummary) || fileNameMatches)))
                {
                    // A fresh empty list is made for each kept file; it may stay empty and is
                    // still ranked and listed.
                    searchResult[resultPath] = new List<string>();

                    // Example: summary "a red car and red" with words red and car gives 2 words
                    // found, 3 matches and a distance of 1. The rank is 200000 + 99900 + 3 =
                    // 299903.
                    int customRank = CalculateAutoSummaryRank(autoSummary, wordsArray);
                    if (fileNameMatches)
                    {
                        // A file-name match adds 500000, more than five words' worth of the
                        // 100000-per-word tier, so name hits usually sort first.
                        customRank += 500000;
                    }

                    if (!string.IsNullOrEmpty(autoSummary))
                    {
                        var sentences = SplitIntoSentences(autoSummary);
                        List<string> matchingSentences;

                        // Sentence selection needs only one of the words per sentence.
                        // CheckContentMatch, by contrast, needs all of them somewhere in the
                        // summary.
                        if (matchWord)
                        {
                            RegexOptions wordSearchOptions = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                            matchingSentences = sentences.Where(s =>
                                wordsArray.Any(word => Regex.IsMatch(s, @"\b" + Regex.Escape(word) + @"\b", wordSearchOptions))
                            ).ToList();
                        }
                        else
                        {
                            StringComparison wordComparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                            matchingSentences = sentences.Where(s =>
                                wordsArray.Any(word => s.IndexOf(word, wordComparison) >= 0)
                            ).ToList();
                        }

                        // Always add something to searchResult if file passed filters
                        if (matchingSentences.Count > 0)
                        {
                            foreach (var sentence in matchingSentences)
                            {
                                searchResult[resultPath].Add(sentence.Trim());
                            }
                        }
                        else if (sentences.Count > 0)
                        {
                            // Fallback: use first sentence if no regex match
                            searchResult[resultPath].Add(sentences[0].Trim());
                        }
                        // If both are empty, List stays empty - GenerateResult will handle this
                    }

                    // The rank is stored for every kept file, even one with no sentences, so it
                    // still appears in the sorted list.
                    resultRank[resultPath] = customRank;
                }
            }

            // Apply sorting
            int rankOrder = Form1.mainForm.rankOrder;
            // Order 1 replaces each rank with the file's last-write Unix timestamp and sorts
            // newest first. Order 2 also overwrites the ranks but sorts by file name ascending.
            // Any other value sorts by the custom rank.
            if (rankOrder == 1)
            {
                RankByDateWindowsIndex();
                // resultRankSorted is a deferred LINQ query, so it is evaluated in
                // GenerateResultWindowsIndex against resultRank as it is then.
                resultRankSorted = resultRank.OrderByDescending(entry => entry.Value);
            }
            else if (rankOrder == 2)
            {
                RankByDateWindowsIndex();
                resultRankSorted = resultRank.OrderBy(x => Path.GetFileName(x.Key));
            }
            else
            {
                resultRankSorted = resultRank.OrderByDescending(entry => entry.Value);
            }

            // The timer stops before HTML is built, so the elapsed time shown excludes rendering.
            StopTimer();
            GenerateResultWindowsIndex();
        }

        /// <summary>
        /// Builds the result page from searchResult, resultRankSorted, elapsedTime and
        /// _totalResultsCount, and passes it to DisplayResult. It must run after Search has filled
        /// that state.
        /// </summary>
        private void GenerateResultWindowsIndex()
        {
            string resultPath, encodedResultPath, resultPathFileExtension, resultPathFile, resultPathFolder, encodedFolder, dateString;
            StringBuilder html = new StringBuilder();
            string resultHtml, fileIcon;
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
            int resultPathCount = searchResult.Count;

            // Determine the actual total (-10000 = capped at 10000+)
            bool isCapped = (_appLicense == 0 && _totalResultsCount == -10000);
            // In free mode a positive count wins, -10000 becomes 10000, and otherwise the number
            // of kept files is used. With a full license it is always the kept-file count.
            int totalResults = (_appLicense == 0 && _totalResultsCount > 0) ? _totalResultsCount : (isCapped ? 10000 : resultPathCount);

            // How many we're actually showing
            int resultsToShow = (_appLicense == 0) 
                ? Math.Min(resultPathCount, FreeVersionMaxResults) 
                : resultPathCount;

            bool showTrial = (_appLicense == 0) && (totalResults > FreeVersionMaxResults || isCapped);

            // With no kept files, only the localized no-results text is shown, plus the trial
            // notice when the file loader reports the free limit reached.
            if (resultPathCount == 0)
            {
                resultHtml = LocalizationManager.GetString("ResultsNoResultsHtml");
                if (Form1.mainForm.fileLoader.isFreeVersionLimitReached)
                {
                    resultHtml += htmlLibrary.trialSearchMessage;
                }
                DisplayResult(resultHtml);
                return;
            }

            // Build the header message
            string timeUnit = elapsedTime.Contains(":") ? LocalizationManager.GetString("TimeMinutes") : LocalizationManager.GetString("TimeSeconds");
            
            if (showTrial)
            {
                // Free version with trial message
                html.Append(string.Format(LocalizationManager.GetString("ResultsShowingHtml"), 
                    resultsToShow.ToString("N0", CultureInfo.CurrentUICulture),
                    totalResults.ToString("N0", CultureInfo.CurrentUICulture),
                    isCapped ? "+" : "",
                    elapsedTime, 
                    timeUnit));
            }
            else
            {
                // Full version or free version with few results
                html.Append(string.Format(LocalizationManager.GetString("ResultsFoundHtml"), 
                    resultPathCount.ToString("N0", CultureInfo.CurrentUICulture),
                    elapsedTime, 
                    timeUnit));
            }

            int displayedCount = 0;
            // Walks files in sorted order and stops after resultsToShow, so free mode renders only
            // the top 10.
            foreach (KeyValuePair<string, int> entry in resultRankSorted)
            {
                if (displayedCount >= resultsToShow)
                {
                    break;
                }
                
                displayedCount++;
                resultPath = entry.Key;
                // Paths are URL-encoded inside the open| and showindex| link targets, so
                // separators and spaces survive as one href value.
                encodedResultPath = System.Web.HttpUtility.UrlEncode(resultPath);
                resultPathFileExtension = Path.GetExtension(resultPath).Replace(".", "");
                resultPathFile = Path.GetFileName(resultPath);
                // The date is read from the file system now, not from the index, and formatted in
                // the current UI culture.
                dateString = File.GetLastWriteTime(resultPath).ToString("MMMM dd, yyyy H:mm", cultureInfo);
                fileIcon = GetFileIcon(resultPathFileExtension);
                resultPathFolder = Path.GetDirectoryName(resultPath);
                encodedFolder = System.Web.HttpUtility.UrlEncode(resultPathFolder);

                html.Append(@"<table cellspacing=0 cellpadding=0 border=0>
                <tr>
                    <td class='file-icon'><img src='");
                html.Append(fileIcon);
                html.Append(@"''/></td>
                <td><a href='open|");
                html.Append(encodedResultPath);
                html.Append("'>");
                html.Append(resultPathFile);
                html.Append(@"</a></td>
                </tr>
                <tr>
                    <td>&nbsp;</td>
                    <td class='file-path'><a class='file_path_link' href='open|");
                html.Append(encodedFolder);
                html.Append("'>");
                html.Append(resultPathFolder);
                html.Append("</a>, ");
                html.Append(LocalizationManager.GetString("ResultsModifiedOn"));
                html.Append(" ");
                html.Append(dateString);
                html.Append(@"</td>
                </tr>
                </table>");

                // Display search result segments
                if (searchResult.ContainsKey(resultPath) && searchResult[resultPath].Count > 0)
                {
                    int resultCount = 0;
                    // At most numericUpDownResultsPerFile sentences are shown per file, in the
                    // order they were stored.
                    foreach (var line in searchResult[resultPath].Take(Properties.Settings.Default.numericUpDownResultsPerFile))
                    {
                        string contextLineColorized = ColorizeResult(line);
                        html.Append("<div class='fragment'><img src='");
                        html.Append(htmlLibrary.arrow);
                        html.Append("'/>&nbsp;<a href='showindex|");
                        html.Append(encodedResultPath);
                        html.Append("|");
                        // The 0-based position of the sentence in that file's list is written into
                        // the showindex| link, after the encoded path and a separator.
                        html.Append(resultCount);
                        html.Append("' class='fragment-link'>");
                        html.Append(contextLineColorized);
                        html.Append("</a></div>");
                        resultCount++;
                    }
                }

                html.Append("<br>");
            }

            // Add trial message if needed
            if (showTrial)
            {
                // The trial message's TOTAL_FILES_FOUND placeholder becomes the exact total, or
                // "10000+" when capped.
                string totalDisplay = isCapped ? "10000+" : totalResults.ToString();
                string filesFoundMessage = htmlLibrary.trialSearchMessageWindowsIndex.Replace("TOTAL_FILES_FOUND", totalDisplay);
                html.Append(filesFoundMessage);
            }

            resultHtml = html.ToString();
            DisplayResult(resultHtml);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a quoted SQL literal: it's becomes it''s.
        /// </summary>
        private string EscapeForSql(string s)
        {
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Doubles double quotes for the quoted CONTAINS term and then single quotes for the
        /// enclosing SQL literal.
        /// </summary>
        private string EscapeForContains(string s)
        {
            return s.Replace("\"", "\"\"").Replace("'", "''");
        }

        /// <summary>
        /// Every word must match the file name (AND), in step with the AND between the LIKE terms.
        /// Whole-word mode uses \b boundaries, so "red" matches "red-car.txt" but not
        /// "red_car.txt", where the underscore is a word character.
        /// </summary>
        private bool CheckFileNameMatch(string fileName, string[] words)
        {
            foreach (string word in words)
            {
                if (matchWord)
                {
                    RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                    if (!Regex.IsMatch(fileName, @"\b" + Regex.Escape(word) + @"\b", options))
                    {
                        return false;
                    }
                }
                else
                {
                    StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                    if (fileName.IndexOf(word, comparison) < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// An empty summary never matches. Otherwise every word must occur under the current case
        /// and whole-word options, and the first miss returns false.
        /// </summary>
        private bool CheckContentMatch(string autoSummary, string[] words)
        {
            if (string.IsNullOrEmpty(autoSummary))
                return false;

            foreach (string word in words)
            {
                if (matchWord)
                {
                    RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                    if (!Regex.IsMatch(autoSummary, @"\b" + Regex.Escape(word) + @"\b", options))
                    {
                        return false;
                    }
                }
                else if (caseSensitive)
                {
                    if (autoSummary.IndexOf(word, StringComparison.Ordinal) < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (autoSummary.IndexOf(word, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Splits after ., ! or ? followed by whitespace; the lookbehind keeps the punctuation.
        /// "One. Two! Three" gives "One.", "Two!" and "Three", while "v1.2 done" stays whole.
        /// </summary>
        private List<string> SplitIntoSentences(string text)
        {
            // Split into sentences on sentence-ending punctuation followed by whitespace
            string[] sentences = Regex.Split(text, @"(?<=[.!?])\s+");
            return sentences.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList();
        }

        /// <summary>
        /// Counts non-overlapping occurrences: after a hit the search resumes past the whole word,
        /// so "aa" occurs once in "aaa".
        /// </summary>
        private int CountOccurrences(string text, string word)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(word))
            {
                return 0;
            }

            if (matchWord)
            {
                RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                return Regex.Matches(text, @"\b" + Regex.Escape(word) + @"\b", options).Count;
            }
            else
            {
                StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                int count = 0;
                int index = 0;
                while ((index = text.IndexOf(word, index, comparison)) >= 0)
                {
                    count++;
                    index += word.Length;
                }
                return count;
            }
        }

        /// <summary>
        /// Scores in tiers: 100000 per distinct word found, 100 per point of proximity bonus (1000
        /// minus the smallest distance, floored at 0), plus 1 per occurrence. The word tier
        /// dominates while the occurrence count stays under 100.
        /// </summary>
        private int CalculateAutoSummaryRank(string autoSummary, string[] searchWords)
        {
            if (string.IsNullOrEmpty(autoSummary) || searchWords == null || searchWords.Length == 0)
            {
                return 0;
            }

            int score = 0;
            int wordsFound = 0;
            int totalMatches = 0;

            foreach (string word in searchWords)
            {
                int occurrences = CountOccurrences(autoSummary, word);
                if (occurrences > 0)
                {
                    wordsFound++;
                    totalMatches += occurrences;
                }
            }

            int wordDistanceBonus = 0;
            if (searchWords.Length > 1 && wordsFound >= 2)
            {
                int smallestDistance = CalculateSmallestDistance(autoSummary, searchWords);
                // A distance of 0, e.g. adjacent words with no gap, gives no bonus. int.MaxValue
                // (a word absent) and distances of 1000 or more end at a bonus of 0.
                if (smallestDistance > 0)
                {
                    wordDistanceBonus = Math.Max(0, 1000 - smallestDistance);
                }
            }

            return (wordsFound * 100000) + (wordDistanceBonus * 100) + totalMatches;
        }

        /// <summary>
        /// For each occurrence of the first word, a chain is built greedily: every later word takes
        /// its occurrence nearest to the end of the previous one. The gaps are summed and the
        /// smallest sum is returned; with words red, car in "a red car and red" the chains give 1
        /// and 11, so 1.
        /// </summary>
        private int CalculateSmallestDistance(string text, string[] searchWords)
        {
            if (searchWords.Length < 2) return 0;

            List<List<int>> wordPositions = new List<List<int>>();

            if (matchWord)
            {
                RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                foreach (string word in searchWords)
                {
                    var positions = new List<int>();
                    foreach (Match m in Regex.Matches(text, @"\b" + Regex.Escape(word) + @"\b", options))
                    {
                        positions.Add(m.Index);
                    }
                    wordPositions.Add(positions);
                }
            }
            else
            {
                // Without whole-word mode, case-insensitivity is done by lowercasing both the text
                // and the words and then comparing ordinally.
                string searchText = caseSensitive ? text : text.ToLower();
                string[] words = caseSensitive ? searchWords : searchWords.Select(w => w.ToLower()).ToArray();

                foreach (string word in words)
                {
                    var positions = new List<int>();
                    int idx = 0;
                    while ((idx = searchText.IndexOf(word, idx, StringComparison.Ordinal)) >= 0)
                    {
                        positions.Add(idx);
                        idx += word.Length;
                    }
                    wordPositions.Add(positions);
                }
            }

            // If any word never occurs, int.MaxValue is returned, which gives a bonus of 0 in
            // CalculateAutoSummaryRank.
            if (wordPositions.Any(p => p.Count == 0))
            {
                return int.MaxValue;
            }

            int minTotalDistance = int.MaxValue;

            foreach (int pos1 in wordPositions[0])
            {
                int totalDistance = 0;
                int currentPos = pos1 + searchWords[0].Length;

                for (int i = 1; i < searchWords.Length; i++)
                {
                    int minDistForWord = int.MaxValue;
                    int bestPos = -1;

                    foreach (int nextPos in wordPositions[i])
                    {
                        // The distance is measured from the end of the previous match to the start
                        // of this one, as an absolute value, so a word before the previous one
                        // also counts.
                        int dist = Math.Abs(nextPos - currentPos);
                        if (dist < minDistForWord)
                        {
                            minDistForWord = dist;
                            bestPos = nextPos;
                        }
                    }

                    if (bestPos >= 0)
                    {
                        totalDistance += minDistForWord;
                        currentPos = bestPos + searchWords[i].Length;
                    }
                }

                if (totalDistance < minTotalDistance)
                {
                    minTotalDistance = totalDistance;
                }
            }

            return minTotalDistance;
        }

        /// <summary>
        /// Exact phrase gives CONTAINS('"red car"') with no wildcard. Otherwise each word becomes a
        /// prefix term, e.g. CONTAINS('"red*"') AND CONTAINS('"car*"'), so all words must be
        /// present.
        /// </summary>
        private string BuildContainsClause(string[] words)
        {
            if (exactPhrase)
            {
                return $"CONTAINS('\"{EscapeForContains(words[0])}\"')";
            }

            if (words.Length == 1)
            {
                return $"CONTAINS('\"{EscapeForContains(words[0])}*\"')";
            }

            IEnumerable<string> terms = words.Select(word => $"CONTAINS('\"{EscapeForContains(word)}*\"')");
            return string.Join(" AND ", terms);
        }

        /// <summary>
        /// Each word becomes a substring LIKE on System.FileName, joined with AND. The exact-phrase
        /// and single-word cases both produce one LIKE over words[0].
        /// </summary>
        private string BuildFileNameClause(string[] words)
        {
            if (exactPhrase)
            {
                return $"System.FileName LIKE '%{EscapeForSql(words[0])}%'";
            }

            if (words.Length == 1)
            {
                return $"System.FileName LIKE '%{EscapeForSql(words[0])}%'";
            }

            IEnumerable<string> terms = words.Select(word => $"System.FileName LIKE '%{EscapeForSql(word)}%'");
            return string.Join(" AND ", terms);
        }

        /// <summary>
        /// Overwrites the rank of every kept file with its last-write time as a Unix timestamp, so
        /// ordering by value sorts by modification date.
        /// </summary>
        private void RankByDateWindowsIndex()
        {
            foreach (KeyValuePair<string, List<string>> entry in searchResult)
            {
                DateTime fileLastModified = File.GetLastWriteTime(entry.Key);
                resultRank[entry.Key] = ConvertToUnixTimestamp(fileLastModified);
            }
        }
    }
}
