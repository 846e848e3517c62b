using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TormeRa.Cache
{
    /// <summary>
    /// Keeps each cached folder in one file "&lt;cacheKey&gt;.cache" under the given directory.
    /// </summary>
    public class FolderCacheService
    {
        private readonly FolderCacheSerializer _serializer;

        public FolderCacheService(FolderCacheSerializer serializer)
        {
            _serializer = serializer;
        }

        /// <summary>
        /// Writes the files within the options' limits and returns how many it stored.
        /// </summary>
        public int Save(string directory, string cacheKey, List<FileData> files, FolderCacheSaveOptions options)
        {
            var stored = new List<FileData>();
            long size = 0;
            foreach (var file in files)
            {
                var text = file.Text ?? "";
                // The size cap is checked on the whole text, before it is cut to the length cap.
                if (Encoding.UTF8.GetByteCount(text) > options.MaxTextFileSizeMb * 1024L * 1024)
                    continue;
                if (text.Length > options.MaxExtractedTextLength)
                    text = text.Substring(0, options.MaxExtractedTextLength);
                var record = new FileData(file.FilePath, text);
                size += _serializer.GetRecordSize(record);
                if (size > options.MaxCacheFileSizeBytes)
                    break;
                stored.Add(record);
            }

            using (var stream = new FileStream(GetCachePath(directory, cacheKey), FileMode.Create, FileAccess.Write))
            {
                _serializer.Write(stream, stored);
            }
            return stored.Count;
        }

        public void Delete(string directory, string cacheKey)
        {
            var path = GetCachePath(directory, cacheKey);
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// The cached files, or null when the cache file is missing or cannot be read.
        /// </summary>
        public List<FileData> Load(string directory, string cacheKey)
        {
            var path = GetCachePath(directory, cacheKey);
            if (!File.Exists(path))
                return null;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return _serializer.Read(stream);
                }
            }
            catch
            {
                return null;
            }
        }

        private static string GetCachePath(string directory, string cacheKey)
        {
            return Path.Combine(directory, cacheKey + ".cache");
        }
    }
}
