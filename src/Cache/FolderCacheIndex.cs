using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TormeRa.Cache
{
    /// <summary>
    /// The rules over the cache index: which entry holds a folder, how keys are made, which key
    /// is the oldest.
    /// </summary>
    public static class FolderCacheIndex
    {
        private static readonly object KeyLock = new object();
        private static long _lastRequestedTicks;
        private static long _lastKeyTicks;

        /// <summary>
        /// Folders match by exact, case-sensitive path string, as SettingsManager.AddFolderToHistory
        /// compares them.
        /// </summary>
        public static FolderCacheEntry FindByFolder(IEnumerable<FolderCacheEntry> entries, string folderPath)
        {
            return entries.FirstOrDefault(x => x.FolderPath == folderPath);
        }

        /// <summary>
        /// The key is the time's ticks as a decimal string, so keys order by time under long.Parse.
        /// </summary>
        public static string CreateCacheKey(DateTime now)
        {
            lock (KeyLock)
            {
                // A second key asked for within the same tick moves one tick on, so it still
                // differs; a time earlier than the last request is taken as it is.
                var ticks = now.Ticks;
                if (ticks >= _lastRequestedTicks && ticks <= _lastKeyTicks)
                    ticks = _lastKeyTicks + 1;
                _lastRequestedTicks = now.Ticks;
                _lastKeyTicks = ticks;
                return ticks.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The smallest key by number, or null when there are none.
        /// </summary>
        public static string FindOldestCacheKey(IEnumerable<string> keys)
        {
            return keys.OrderBy(x => long.Parse(x, CultureInfo.InvariantCulture)).FirstOrDefault();
        }
    }
}
