using System.Collections.Generic;

namespace TormeRa
{
    /// <summary>
    /// What a search hands back to the UI thread: the results page and the data behind its links.
    /// </summary>
    public class SearchExecutionResult
    {
        public string ResultHtml { get; set; }
        public Dictionary<string, List<string>> SearchResult { get; set; }
        public Dictionary<string, List<SearchResultLocation>> ResultLocations { get; set; }
        public string[] WordsArray { get; set; }
    }
}
