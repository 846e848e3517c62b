using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TormeRa.Tests
{
    public class SearchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SearchTests_" + Guid.NewGuid().ToString("N"));

        public SearchTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private FileData Write(string name, string text, int daysOld = 0)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return new FileData(path, text);
        }

        private static SearchOptions Options(bool caseSensitive = false, bool matchWord = false, bool exactPhrase = false,
            bool fileNames = false, int rankOrder = 0, int perFile = 10, bool freeLimit = false, List<string> keywords = null)
        {
            return new SearchOptions
            {
                CaseSensitive = caseSensitive,
                MatchWord = matchWord,
                ExactPhrase = exactPhrase,
                SearchInFileNames = fileNames,
                RankOrder = rankOrder,
                ResultsPerFile = perFile,
                IsFreeVersionLimitReached = freeLimit,
                FileEnumerationOptions = new FileEnumerationOptions { IncludeText = true, TextFileExtensions = " .txt " },
                LoadedKeywords = keywords ?? new List<string>()
            };
        }

        private static string Names(SearchExecutionResult result)
        {
            return string.Join(",", result.SearchResult.Keys.Select(Path.GetFileName).OrderBy(n => n));
        }

        [Theory]
        [InlineData(false, "both.txt")]
        [InlineData(true, "both.txt,one.txt")]
        public void AllWordsNeedEveryWordAnyWordNeedsOne(bool anyWord, string expected)
        {
            var files = new List<FileData> { Write("both.txt", "An apple. A banana."), Write("one.txt", "Only an apple."), Write("none.txt", "Cherry.") };
            var options = Options();

            var result = anyWord
                ? new SearchTextEitherKW().SearchTextAnyKW("apple banana", files, false, options, CancellationToken.None)
                : new SearchText().Search("apple banana", files, false, options, CancellationToken.None);

            Assert.Equal(expected, Names(result));
        }

        // red.pdf holds every word but its type is switched off, so it is never a result.
        [Theory]
        [InlineData("red fox", null, false, false, false, false, "blue.txt,red.txt")]
        [InlineData("Red fox", null, true, false, false, false, "red.txt")]
        [InlineData("red fox", null, false, true, false, false, "red.txt")]
        [InlineData("jumps red", null, false, false, false, false, "red.txt")]
        [InlineData("jumps red", null, false, false, true, false, "")]
        [InlineData("red fox jumps", null, false, false, true, false, "red.txt")]
        [InlineData("blue sleep", null, false, false, false, false, "")]
        [InlineData("blue sleep", null, false, false, false, true, "blue.txt")]
        [InlineData("", "red fox|  |jumps", false, false, false, false, "red.txt")]
        [InlineData("", "fox jumps|sleep", false, false, false, false, "")]
        public void AllWordsRulesDecideTheFiles(string query, string imported, bool caseSensitive, bool matchWord, bool exactPhrase, bool fileNames, string expected)
        {
            var files = new List<FileData>
            {
                Write("red.txt", "The Red fox jumps. Nothing else."),
                Write("blue.txt", "the red foxes sleep."),
                Write("red.pdf", "The Red fox jumps blue sleep.")
            };
            var options = Options(caseSensitive, matchWord, exactPhrase, fileNames, keywords: imported?.Split('|').ToList());

            var result = new SearchText().Search(query, files, imported != null, options, CancellationToken.None);

            Assert.Equal(expected, Names(result));
        }

        [Theory]
        [InlineData(0, "bravo,charlie,alpha")]
        [InlineData(1, "charlie,alpha,bravo")]
        [InlineData(2, "alpha,bravo,charlie")]
        public void RankOrderOrdersTheFiles(int rankOrder, string expected)
        {
            var files = new List<FileData>
            {
                Write("alpha.txt", "kiwi.", 5),
                Write("bravo.txt", "kiwi. kiwi. kiwi.", 9),
                Write("charlie.txt", "kiwi. kiwi.", 1)
            };

            string html = new SearchText().Search("kiwi", files, false, Options(rankOrder: rankOrder), CancellationToken.None).ResultHtml;

            string order = string.Join(",", new[] { "alpha", "bravo", "charlie" }.OrderBy(n => html.IndexOf(">" + n + ".txt</a>", StringComparison.Ordinal)));
            Assert.Equal(expected, order);
        }

        [Theory]
        [InlineData(2, false)]
        [InlineData(5, true)]
        public void PageShowsLinesPerFileAndFreeMessage(int perFile, bool freeLimit)
        {
            var files = new List<FileData> { Write("cats.txt", "A cat & a dog. Cat two! cat three?") };

            string html = new SearchText().Search("cat", files, false, Options(perFile: perFile, freeLimit: freeLimit), CancellationToken.None).ResultHtml;

            Assert.StartsWith("<div class='subtitle'>1 files found in ", html);
            int shown = Math.Min(perFile, 3);
            Assert.Equal(shown, Regex.Matches(html, "href='show\\|").Count);
            Assert.Contains("|" + (shown - 1) + "' class='fragment-link'>", html);
            Assert.Contains("A <span class='highlight'>cat</span> &amp; a dog.", html);
            Assert.Equal(freeLimit, html.Contains(new HtmlLibrary().trialSearchMessage));
        }

        [Fact]
        public void NoResultsPageAndStopRequest()
        {
            var files = new List<FileData> { Write("a.txt", "nothing here") };

            Assert.Equal("<div class='subtitle'>No results found.</div>",
                new SearchText().Search("absent", files, false, Options(), CancellationToken.None).ResultHtml);
            Assert.Throws<OperationCanceledException>(() =>
                new SearchText().Search("nothing", files, false, Options(), new CancellationToken(true)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LocatedLineIsMarkedInItsPassage(bool anyWord)
        {
            const string text = "Intro line.\n  The Needle is here. More text";
            var files = new List<FileData> { Write("hay.txt", text) };
            var options = Options();

            var result = anyWord
                ? new SearchTextEitherKW().SearchTextAnyKW("needle", files, false, options, CancellationToken.None)
                : new SearchText().Search("needle", files, false, options, CancellationToken.None);

            string path = files[0].FilePath;
            Assert.Equal("The Needle is here.", result.SearchResult[path].Single());
            SearchResultLocation location = result.ResultLocations[path].Single();
            var window = TextFragmentWindow.CreateAtPosition(text, location.FragmentIndex, location.FragmentLength, 5);
            Assert.True(window.FragmentFound);
            Assert.Equal("The Needle is here.", window.Text.Substring(window.FragmentOffset, location.FragmentLength));
            Assert.Equal("e.\n  The Needle is here. More", window.Text);
        }

        [Theory]
        [InlineData("234", 2, true, "0123456", 2, false, true)]
        [InlineData("hij", 3, true, "efghij", 3, true, false)]
        [InlineData(" DEF ", 1, true, "cdefghi", 1, true, true)]
        [InlineData("xyz", 4, false, "01234567", 0, false, true)]
        public void FragmentWindowAtTextStartAndEnd(string fragment, int contextChars, bool found, string expectedText, int offset, bool truncatedAtStart, bool truncatedAtEnd)
        {
            var window = TextFragmentWindow.Create("0123456789abcdefghij", fragment, contextChars);

            Assert.Equal(found, window.FragmentFound);
            Assert.Equal(expectedText, window.Text);
            Assert.Equal(offset, window.FragmentOffset);
            Assert.Equal(truncatedAtStart, window.IsTruncatedAtStart);
            Assert.Equal(truncatedAtEnd, window.IsTruncatedAtEnd);
        }
    }
}
