/*
 * Saves what a browser shows as plain text, writes search results to a CSV file with file dates
 * and the search terms each file matched, and reads search terms from a file, one per line. Each
 * operation starts with a file dialog; cancelling it writes nothing, and the import then returns
 * an empty list. The CSV separator and quoting come from the application settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TormeRa.Localization;

namespace TormeRa.Managers
{
    public class ExportManager
    {
        private readonly WebBrowser _browser;

        public ExportManager(WebBrowser browser)
        {
            _browser = browser;
        }

        public void ExportToTxt()
        {
            SaveBrowserText();
        }

        /// <summary>
        /// Converts the whole body markup to text and writes it in the encoding the document
        /// reports, replacing any existing file of that name.
        /// </summary>
        private void SaveBrowserText()
        {
            var saveFileDialog1 = new SaveFileDialog
            {
                Filter = LocalizationManager.GetString("ExportTxtFilter"),
                Title = LocalizationManager.GetString("ExportTxtTitle"),
                DefaultExt = "txt"
            };

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string filename = saveFileDialog1.FileName;
                var doc = _browser.Document;
                var html = doc.Body.OuterHtml;
                var text = HtmlToPlainText(html);
                File.WriteAllText(filename, text, Encoding.GetEncoding(_browser.Document.Encoding));
            }
        }

        /// <summary>
        /// Converts markup with regular expressions in ordered steps. First, runs of non-word
        /// characters between tags are dropped so layout whitespace does not become text. Then
        /// &lt;br&gt; variants become newlines, all remaining tags are stripped, and entities are
        /// decoded. Example: "&lt;div&gt;\r\n&lt;b&gt;a &amp;amp;
        /// b&lt;/b&gt;&lt;br&gt;&lt;/div&gt;" becomes "a &amp; b" followed by a newline.
        /// </summary>
        private string HtmlToPlainText(string html)
        {
            const string tagWhiteSpace = @"(>|$)(\W|\n|\r)+<";//matches one or more (white space or line breaks) between '>' and '<'
            const string stripFormatting = @"<[^>]*(>|$)";//match any character between '<' and '>', even when end tag is missing
            const string lineBreak = @"<(br|BR)\s{0,1}\/{0,1}>";//matches: <br>,<br/>,<br />,<BR>,<BR/>,<BR />
            var lineBreakRegex = new Regex(lineBreak, RegexOptions.Multiline);
            var stripFormattingRegex = new Regex(stripFormatting, RegexOptions.Multiline);
            var tagWhiteSpaceRegex = new Regex(tagWhiteSpace, RegexOptions.Multiline);

            var text = html;
            //Remove tag whitespace/line breaks
            text = tagWhiteSpaceRegex.Replace(text, "><");
            //Replace <br /> with line breaks
            text = lineBreakRegex.Replace(text, Environment.NewLine);
            //Strip formatting
            text = stripFormattingRegex.Replace(text, string.Empty);
            //Decode html specific characters, after the tags are gone, so that an escaped '<' stays text
            text = WebUtility.HtmlDecode(text);
            // The first two characters of the result are dropped whenever more than two exist;
            // shorter text is returned as is.
            if (text.Length > 2)
            {
                text = text.Substring(2);
            }
            return text;
        }

        public void ExportToCsv(Dictionary<string, List<string>> searchResult, String[] wordsArray, bool caseSensitive, bool matchWord)
        {
            ExportResultsToCsv(searchResult, wordsArray, caseSensitive, matchWord);
        }

        /// <summary>
        /// Writes a header row, then one row per result file: name, full path, creation, last-write
        /// and last-access times formatted with the current UI culture, and the matched terms
        /// joined with ';'. Each value is wrapped in the quote character when the quotes setting is
        /// on. A null result set returns before any dialog opens.
        /// </summary>
        private void ExportResultsToCsv(Dictionary<string, List<string>> searchResult, string[] wordsArray, bool caseSensitive, bool matchWord)
        {
            if (searchResult == null)
                return;
            var saveFileDialog1 = new SaveFileDialog
            {
                Filter = LocalizationManager.GetString("ExportCsvFilter"),
                Title = LocalizationManager.GetString("ExportCsvTitle"),
                DefaultExt = "csv"
            };
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string filename = saveFileDialog1.FileName;
                var separator = Properties.Settings.Default.separator;
                string quote = Properties.Settings.Default.checkBoxQuotes ? "\"" : "";
                using (var w = new StreamWriter(filename))
                {
                    w.WriteLine(quote + LocalizationManager.GetString("ExportColumnFileName") + quote + separator +
                                quote + LocalizationManager.GetString("ExportColumnPath") + quote + separator +
                                quote + LocalizationManager.GetString("ExportColumnCreatedDate") + quote + separator +
                                quote + LocalizationManager.GetString("ExportColumnModifiedDate") + quote + separator +
                                quote + LocalizationManager.GetString("ExportColumnLastAccessDate") + quote + separator +
                                quote + LocalizationManager.GetString("ExportColumnTermsMatched") + quote);

                    foreach (var kvp in searchResult)
                    {
                        var resultLine = new StringBuilder();
                        var filePath = kvp.Key;
                        var dtinfo = CultureInfo.CurrentUICulture.DateTimeFormat;

                        resultLine.Append(quote + Path.GetFileName(filePath) + quote + separator);
                        resultLine.Append(quote + filePath + quote + separator);

                        var created = File.GetCreationTime(filePath);
                        resultLine.Append(quote + created.ToString(dtinfo) + quote + separator);

                        var modified = File.GetLastWriteTime(filePath);
                        resultLine.Append(quote + modified.ToString(dtinfo) + quote + separator);

                        var access = File.GetLastAccessTime(filePath);
                        resultLine.Append(quote + access.ToString(dtinfo) + quote + separator);

                        var terms = FindMatchedKeywords(kvp.Value, wordsArray, caseSensitive, matchWord);
                        resultLine.Append(quote + string.Join(";", terms) + quote);

                        w.WriteLine(resultLine.ToString());
                        w.Flush();
                    }
                }

                MessageBox.Show(LocalizationManager.GetString("ExportFinishedMessage"), LocalizationManager.GetString("ExportInformationTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Returns each search word that occurs in any of the file's result sentences, listed once,
        /// in first-match order and spelled as in wordsArray. matchWord wraps the escaped word in
        /// \b boundaries, and without caseSensitive both sides are lowercased. Example: words
        /// {"cat", "Dog"} and the sentence "The dog sat", case-insensitive with whole words, give
        /// ["Dog"].
        /// </summary>
        private List<string> FindMatchedKeywords(List<string> sentences, string[] wordsArray, bool caseSensitive, bool matchWord)
        {
            var matchedWords = new List<string>();

            foreach (var sentence in sentences)
            {
                foreach (var word in wordsArray)
                {
                    if (caseSensitive)
                    {
                        if (matchWord)
                        {
                            if (Regex.IsMatch(sentence, @"\b" + Regex.Escape(word) + @"\b"))
                            {
                                if (!matchedWords.Contains(word))
                                    matchedWords.Add(word);
                            }
                        }
                        else
                        {
                            if (sentence.Contains(word))
                            {
                                if (!matchedWords.Contains(word))
                                    matchedWords.Add(word);
                            }
                        }
                    }
                    else
                    {
                        if (matchWord)
                        {
                            if (Regex.IsMatch(sentence.ToLower(), @"\b" + Regex.Escape(word.ToLower()) + @"\b"))
                            {
                                if (!matchedWords.Contains(word))
                                    matchedWords.Add(word);
                            }
                        }
                        else
                        {
                            if (sentence.ToLower().Contains(word.ToLower()))
                            {
                                if (!matchedWords.Contains(word))
                                    matchedWords.Add(word);
                            }
                        }
                    }
                }
            }

            return matchedWords;
        }

        /// <summary>
        /// Reads every line of the chosen file as a term, blank lines included. When clearExisting
        /// is set and the file has lines, the first line is removed from the result. A read error
        /// shows its message and returns an empty list.
        /// </summary>
        public List<string> ImportSearchTerms(bool clearExisting)
        {
            var ofd = new OpenFileDialog
            {
                Title = LocalizationManager.GetString("ImportSearchTermsTitle"),
                Filter = LocalizationManager.GetString("ImportCsvFilter")
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var terms = new List<string>();
                    using (var reader = new StreamReader(ofd.FileName))
                    {
                        while (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();
                            terms.Add(line);
                        }
                    }

                    if (terms.Count > 0 && clearExisting)
                    {
                        terms.RemoveAt(0);
                        return terms;
                    }

                    return terms;
                }

                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return new List<string>();
                }
            }
            else
            {
                return new List<string>();
            }
        }
    }
}
