namespace TormeRa.Cache
{
    /// <summary>
    /// The limits that FolderCacheService.Save keeps.
    /// </summary>
    public class FolderCacheSaveOptions
    {
        /// <summary>Saving stops before the cache file would grow past this size.</summary>
        public long MaxCacheFileSizeBytes { get; set; }
        /// <summary>Longer texts are cut to this many characters.</summary>
        public int MaxExtractedTextLength { get; set; }
        /// <summary>A file whose text (in UTF-8) is larger than this many MB is not stored.</summary>
        public int MaxTextFileSizeMb { get; set; }
    }
}
