using System.Collections.Generic;

namespace TormeRa
{
    /// <summary>
    /// The search settings taken on the UI thread before a search runs in the background.
    /// </summary>
    public class SearchOptions
    {
        /// <summary>0 relevance, 1 date (newest first), 2 name.</summary>
        public int RankOrder { get; set; }
        public bool CaseSensitive { get; set; }
        public bool MatchWord { get; set; }
        public bool ExactPhrase { get; set; }
        public bool SearchInFileNames { get; set; }
        public bool IsFreeVersionLimitReached { get; set; }
        public int ResultsPerFile { get; set; }
        public int ScalingLevel { get; set; }
        public FileEnumerationOptions FileEnumerationOptions { get; set; }
        public List<string> LoadedKeywords { get; set; }
    }
}
