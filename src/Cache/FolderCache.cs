using System.Collections.Generic;

namespace TormeRa.Cache
{
    // SKELETON: to be written (issue 5), one class per file.
    public class FolderCacheEntry
    {
        public FolderCacheEntry(string cacheKey, string folderPath, int filesCount) { CacheKey = cacheKey; }
        public string CacheKey { get; }
    }

    public static class FolderCacheIndex
    {
        public static FolderCacheEntry FindByFolder(IEnumerable<FolderCacheEntry> entries, string folderPath) { return null; }
        public static string CreateCacheKey(System.DateTime now) { return now.Ticks.ToString(); }
        public static string FindOldestCacheKey(IEnumerable<string> keys) { return null; }
    }

    public class FolderCacheSaveOptions
    {
        public long MaxCacheFileSizeBytes { get; set; }
        public int MaxExtractedTextLength { get; set; }
        public int MaxTextFileSizeMb { get; set; }
    }

    public class FolderCacheSerializer { }

    public class FolderCacheService
    {
        public FolderCacheService(FolderCacheSerializer serializer) { }
        public int Save(string directory, string cacheKey, List<FileData> files, FolderCacheSaveOptions options) { return files.Count; }
        public void Delete(string directory, string cacheKey) { }
    }
}
