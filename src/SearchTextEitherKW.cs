using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace TormeRa
{
    public class SearchTextEitherKW: SearchText
    {

        public SearchExecutionResult SearchTextAnyKW(string textInput, List<FileData> dicFilesRaw, bool areImportedKW, SearchOptions options, CancellationToken token)
        {

            StartTimer();
            // Clear the previously search results and the rank
            searchResult.Clear();
            resultRank.Clear();
            resultLocations.Clear();
            this.options = options;

            // Load a copy of dictionary
            dicFiles = dicFilesRaw.ToDictionary(f => f.FilePath, f => f.Text);
            ClearFileTypes(dicFiles);

            // Store the search text
            searchedWords = textInput;

            // Load the search settings
            caseSensitive = options.CaseSensitive;
            string result, fileText, filePath;
            bool filterMatchWord = matchWord = options.MatchWord;
            bool searchFileNames = options.SearchInFileNames;
            string wordSeparator = " ";
            char[] splitRange;

            if (searchedWords.Contains('"'))
            {
                // With a quote present, each bare word and each quoted phrase becomes one entry;
                // the match group is shared by both alternatives, so e.g. a "b c" gives {a, b c}.
                // Characters outside \w and whitespace are dropped.
                wordsArray = Regex.Matches(searchedWords, @"(?<match>\w+)|\""(?<match>[\w\s]*)""")
                         .Cast<Match>()
                         .Select(m => m.Groups["match"].Value)
                         .ToArray();

                if (!caseSensitive)
                {
                    wordsArray = wordsArray.Select(x => x.ToLower()).ToArray();
                }

            } else { 
                // Get the search Words to a string array.
                if (caseSensitive)
                {
                    // Splits on single spaces only, so tabs or other separators stay inside a
                    // word.
                    wordsArray = searchedWords.Split(new String[] { wordSeparator }, StringSplitOptions.RemoveEmptyEntries);

                }
                else
                {
                    wordsArray = searchedWords.Split(new String[] { wordSeparator }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToLower()).ToArray();
                }

            }

            searchedWordsCount = wordsArray.Length;

            // Find the results by iterating through all the files
            foreach (KeyValuePair<string, string> kvp in dicFiles)
            {
                token.ThrowIfCancellationRequested();
                // Get the file content and file path
                if (caseSensitive)
                {
                    fileText = kvp.Value;
                    filePath = kvp.Key;
                }
                else
                {
                    fileText = kvp.Value.ToLower();
                    filePath = kvp.Key.ToLower();
                }

                // Get the new range after each iteration.
                if (Path.GetExtension(filePath) == ".xls" || Path.GetExtension(filePath) == ".xlsx" || Path.GetExtension(filePath) == ".xlsm")
                {
                    //Excel files, treat each line as a new sentence.
                    splitRange = new char[] { '\n' };
                }
                else
                {
                    // Treat generic Delimiter
                    splitRange = new char[] { '.', '!', '?', '\n', '\t' };
                }


                int startIndex = 0;
                bool patternFound = false;

                if (filterMatchWord)
                {
                    // Check if any of the searched list file contains pattern
                    for (var i = 0; i < wordsArray.Length; i++)
                    {
                        // Words are escaped so symbols in a keyword are matched literally; \b
                        // needs a word character at each end of the keyword to match.
                        patternFound = Regex.IsMatch(fileText, @"\b" + Regex.Escape(wordsArray[i]) + @"\b");
                        if (patternFound) break;
                    }
                    // If pattern not found in the content, try the file name
                    if (searchFileNames && !patternFound)
                    {
                        // Get the file name and see it match any of the search keyword
                        var fileName = Path.GetFileName(filePath);
                        for (var i = 0; i < wordsArray.Length; i++)
                        {
                            // With match-word on, the file name must equal the keyword exactly,
                            // extension included.
                            if (fileName == wordsArray[i])
                            {
                                if (!searchResult.ContainsKey(kvp.Key))
                                {
                                    searchResult[kvp.Key] = new List<string>();
                                }
                                // A file-name match stores the path itself as its context line;
                                // patternFound stays false, so the file is kept without sentence
                                // search.
                                searchResult[kvp.Key].Add(kvp.Key);
                                break;
                            }
                        }

                    }
                }
                else
                {
                    // Check if any of the searched list file contains pattern
                    for (int i = 0; i < wordsArray.Length; i++)
                    {
                        patternFound = fileText.Contains(wordsArray[i]);
                        if (patternFound) break;
                    }
                    // If pattern not found in the content, try the file name
                    if (searchFileNames && !patternFound)
                    {
                        // Get the file name and see it match any of the search keyword
                        var fileName = Path.GetFileName(filePath);
                        for (int i = 0; i < wordsArray.Length; i++)
                        {
                            if (fileName.Contains(wordsArray[i]))
                            {
                                if (!searchResult.ContainsKey(kvp.Key))
                                {
                                    searchResult[kvp.Key] = new List<string>();
                                }
                                searchResult[kvp.Key].Add(kvp.Key);
                                break;
                            }
                        }
                    }
                }

                // If there was no match to patter then move on to next file
                if (!patternFound)
                {
                    continue;
                }

                // Holds the start delimiter of each sentence already collected for this file,
                // across all keywords.
                List<int> indexofMet = new List<int>();

                // Get the substring between two splitters such that we match the pattern and show it as context
                for (var i = 0; i < wordsArray.Length; i++)
                {
                    startIndex = 0;
                    
                    for (int j = 0; j < maxIterationsFile; j++)
                    {
                        // Ordinal search on the lowered text finds case-insensitive matches only
                        // because the words were lowered too; the loop stops after
                        // maxIterationsFile hits per word.
                        var patternLocation = fileText.IndexOf(wordsArray[i], startIndex, StringComparison.Ordinal);
                        if (patternLocation < 0)
                        {
                            break;
                        }
                        // When no delimiter precedes the match this returns -1, so the sentence
                        // then starts at index 0 of the file.
                        var lastLocation = fileText.LastIndexOfAny(splitRange, patternLocation);

                        // A sentence already collected for an earlier hit or word is skipped, so
                        // each sentence appears once per file even when several keywords fall in
                        // it.
                        if (indexofMet.Contains(lastLocation))
                        {
                            startIndex = patternLocation + 1;
                            continue;
                        }
                        indexofMet.Add(lastLocation);

                        var endLocation = fileText.IndexOfAny(splitRange, patternLocation);
                        if (endLocation < 0)
                        {
                            // With no closing delimiter, the sentence runs to the end of the text.
                            endLocation = fileText.Length - 1;
                        }

                        // The next search resumes at the closing delimiter, so further hits in the
                        // same sentence are not visited again.
                        startIndex = endLocation;
                        try
                        {
                            // The substring is cut from the original text so the context keeps its
                            // casing; offsets agree with the lowered copy only while lowering
                            // keeps the length. The length includes the closing delimiter, e.g.
                            // delimiters at 10 and 25 give 15 characters from index 11.
                            result = kvp.Value.Substring(lastLocation + 1, endLocation - lastLocation);
                        }
                        catch (Exception)
                        {
                            // If the offsets fall outside the text, this hit is dropped and the
                            // scan goes on from the end of its sentence.
                            continue;
                        }

                        // Make sure it matches any of the search pattern or continue with next
                        var searchflag = 0;
                        // The cut sentence is checked again against every word, so a substring hit
                        // that is not a whole word in this sentence is left out when match-word is
                        // on.
                        for (var k = 0; k < wordsArray.Length; k++)
                        {
                            string resultText;
                            if (caseSensitive)
                            {
                                resultText = result;
                            }
                            else
                            {
                                resultText = result.ToLower();
                            }

                            if (filterMatchWord)
                            {
                                if (Regex.IsMatch(resultText, @"\b" + Regex.Escape(wordsArray[k]) + @"\b"))
                                {
                                    searchflag = 1;
                                    break;
                                }
                            }
                            else
                            {
                                if (resultText.Contains(wordsArray[k]))
                                {
                                    searchflag = 1;
                                    break;
                                }
                            }
                        }
                        if (searchflag == 0)
                        {
                            continue;
                        }

                        // Strip HTML from the result
                        result = StripHTML(result);

                        // Remove leading and trailing white spaces.
                        result = result.Trim();

                        if (!searchResult.ContainsKey(kvp.Key))
                        {
                            searchResult[kvp.Key] = new List<string>();
                        }
                        searchResult[kvp.Key].Add(result);
                        AddLocation(kvp.Key, kvp.Value, lastLocation + 1, endLocation - lastLocation);
                    }
                }
            }
            // Order the result by relevance score
            CheckRank();
            StopTimer();
            // Show the result.
            return CreateExecutionResult(GenerateResult());
        }
    }
}
