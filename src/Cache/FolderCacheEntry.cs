namespace TormeRa.Cache
{
    /// <summary>
    /// One cached folder: the key that names its cache file and orders it by time, the folder and
    /// the number of files the cache holds.
    /// </summary>
    public class FolderCacheEntry
    {
        public FolderCacheEntry(string cacheKey, string folderPath, int filesCount)
        {
            CacheKey = cacheKey;
            FolderPath = folderPath;
            FilesCount = filesCount;
        }

        public string CacheKey { get; }
        public string FolderPath { get; }
        public int FilesCount { get; }
    }
}
