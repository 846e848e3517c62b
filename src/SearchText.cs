using System;
using System.Collections.Generic;
using System.Threading;

namespace TormeRa
{
    // SKELETON: to be written (issue 6).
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

        public Dictionary<string, List<string>> SearchResult => searchResult;

        public SearchExecutionResult Search(string searchedWords, List<FileData> files, bool areImportedKW, SearchOptions options, CancellationToken token) { throw new NotImplementedException(); }
        protected void StartTimer() { }
        protected void StopTimer() { }
        protected void ClearFileTypes(Dictionary<string, string> files) { }
        protected string StripHTML(string text) { return text; }
        protected void CheckRank() { }
        protected string GenerateResult() { return ""; }
        protected void DisplayResult(string html) { }
        protected int ConvertToUnixTimestamp(DateTime date) { return 0; }
        public string GetFileIcon(string extension) { return ""; }
        public string ColorizeResult(string text) { return text; }
        protected SearchExecutionResult CreateExecutionResult(string html) { throw new NotImplementedException(); }
    }
}
