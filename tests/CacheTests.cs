/*
 * Tests the folder loader and the folder cache against real files: a temporary folder of test
 * files, the real cache directory under LocalApplicationData and the real Settings.Default. The
 * constructor saves the settings it changes and the per-user files the loader may write, and
 * Dispose puts them back, deletes every cache key a test registered in _cacheKeys and removes the
 * folder. Each FileLoader test reads the folder through Load, which captures the arguments of
 * LoadCompleted, and then checks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TormeRa;
using TormeRa.Cache;
using TormeRa.Managers;
using TormeRa.Properties;
using TormeRa.Readers;
using Xunit;

public class CacheTests : IDisposable
{
    /// <summary>
    /// Every setting that the constructor or a test changes must be listed here, or it is not
    /// restored.
    /// </summary>
    private static readonly string[] SettingNames = { "NeedUpgrade", "checkBoxIncludeSubfolders", "checkBoxTxt", "checkBoxRtf", "maxSizeAll" };
    private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    // The directory that FileLoadingManager saves the cache into.
    private static readonly string CacheDir = Path.Combine(AppData, "TormeRa");
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "CacheTests" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured at construction, before the constructor body changes any of these settings.
    /// </summary>
    private readonly object[] _savedSettings = SettingNames.Select(n => Settings.Default[n]).ToArray();
    private readonly Dictionary<string, byte[]> _savedFiles = new Dictionary<string, byte[]>();
    /// <summary>
    /// Holds the keys a test saved into the shared cache directory; Dispose deletes each one so
    /// that runs leave no cache files behind.
    /// </summary>
    private readonly List<string> _cacheKeys = new List<string>();
    private readonly FolderCacheService _service = new FolderCacheService(new FolderCacheSerializer());
    private readonly SettingsManager _settings = new SettingsManager(null);

    public CacheTests()
    {
        // Each file is saved as bytes, or as null when absent, so Dispose can restore its exact
        // content or delete a file the run created.
        foreach (var file in new[] { Constants.LOG_FILE, Path.Combine(Path.GetDirectoryName(Constants.TRIAL_FILE_PATH), "searchedTextFile.txt"), Path.Combine(Path.GetDirectoryName(Constants.TRIAL_FILE_PATH), "windowsIndexFolders.txt") })
            _savedFiles[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
        // Initialize saves the settings when NeedUpgrade is set.
        Settings.Default.NeedUpgrade = false;
        // Initialize runs before the test values below are set.
        _settings.Initialize();
        Directory.CreateDirectory(_folder);
        Directory.CreateDirectory(CacheDir);
        Settings.Default.checkBoxIncludeSubfolders = true;
        Settings.Default.checkBoxTxt = true;
        Settings.Default.checkBoxRtf = false;
        // The tests treat this cap as megabytes: a file of 1 MB plus one byte is left out.
        Settings.Default.maxSizeAll = 1;
    }

    public void Dispose()
    {
        for (var i = 0; i < SettingNames.Length; i++)
            Settings.Default[SettingNames[i]] = _savedSettings[i];
        foreach (var file in _savedFiles)
        {
            if (file.Value == null) File.Delete(file.Key);
            else File.WriteAllBytes(file.Key, file.Value);
        }
        foreach (var key in _cacheKeys)
            _service.Delete(CacheDir, key);
        Directory.Delete(_folder, true);
    }

    private void Write(string name, string text)
    {
        var path = Path.Combine(_folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    private FileLoader CreateLoader()
    {
        // Both callbacks of the reader factory discard what they receive.
        return new FileLoader(_settings, new FileReaderFactory((path, error) => { }, message => { }, 10));
    }

    private (string Count, List<FileData> Files, string Elapsed, int MaxReached, string Folder, bool Reload) Load(
        FileLoader loader, bool reload, CancellationToken token = default(CancellationToken))
    {
        (string, List<FileData>, string, int, string, bool) result = default;
        // The result is read as soon as GetAllText returns, so this relies on LoadCompleted being
        // raised before that return; otherwise the default tuple, with a null list, comes back.
        loader.LoadCompleted += (c, f, e, m, p, r) => result = (c, f, e, m, p, r);
        loader.GetAllText(_folder, reload, token);
        return result;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FileLoader_ReadsSwitchedOnTypesWithinSizeCap_AndSkipsFailedFile(bool includeSubfolders)
    {
        // Set for each case, after the constructor's default of true.
        Settings.Default.checkBoxIncludeSubfolders = includeSubfolders;
        Write("a.txt", "alpha");
        Write("b.rtf", "beta");
        // One byte of text is not a valid PDF, so the read fails and the file is left out but
        // logged.
        Write("bad.pdf", "x");
        Write(Path.Combine("sub", "c.txt"), "gamma");
        // 1,048,577 bytes, one byte over the 1 MB cap.
        File.WriteAllBytes(Path.Combine(_folder, "big.txt"), new byte[1024 * 1024 + 1]);
        var loader = CreateLoader();
        var progress = new List<(int, int)>();
        loader.ProgressReported += (done, total) => progress.Add((done, total));

        var result = Load(loader, false);

        // b.rtf is dropped because its type is switched off, big.txt by its size, and bad.pdf by
        // its failed read.
        var expected = includeSubfolders ? new[] { "alpha", "gamma" } : new[] { "alpha" };
        Assert.Equal(expected, result.Files.Select(f => f.Text).OrderBy(t => t));
        Assert.Equal(expected.Length.ToString(), result.Count);
        Assert.Equal((0, _folder, false), (result.MaxReached, result.Folder, result.Reload));
        Assert.False(loader.isFreeVersionLimitReached);
        // Elapsed has two decimals, and its separator depends on the culture, for example 0.04 or
        // 0,04.
        Assert.Matches(@"^\d+[.,]\d\d$", result.Elapsed);
        // Every file is reported in a small folder: a.txt, bad.pdf and c.txt are taken in.
        var taken = includeSubfolders ? 3 : 2;
        Assert.Equal(Enumerable.Range(1, taken).Select(i => (i, taken)), progress);
        Assert.Contains(Path.Combine(_folder, "bad.pdf"), File.ReadAllText(Constants.LOG_FILE));
    }

    [Fact]
    public void FileLoader_StopsAtMaxFiles_AndSetsTheFlag()
    {
        for (var i = 0; i < 3; i++)
            Write(i + ".txt", "text " + i);
        var loader = CreateLoader();
        // The limit is set on the instance after construction and before any read.
        loader.maxFiles = 2;

        var result = Load(loader, true);

        // Three files against a cap of two: two are read, the count string is "2" and MaxReached
        // is 1.
        Assert.Equal(("2", 2, 1), (result.Count, result.Files.Count, result.MaxReached));
        Assert.True(loader.isFreeVersionLimitReached);
    }

    [Fact]
    public void FileLoader_Cancelled_Throws()
    {
        Write("a.txt", "alpha");
        var loader = CreateLoader();
        var completed = false;
        loader.LoadCompleted += (c, f, e, m, p, r) => completed = true;

        // The token is already cancelled, so the read throws before completing, and the exception
        // reaches the caller instead of ending in LoadCompleted.
        Assert.Throws<OperationCanceledException>(() => loader.GetAllText(_folder, true, new CancellationToken(true)));
        Assert.False(completed);
    }

    [Fact]
    public void FileLoader_CachedFolder_KeepsOldTextUntilReload_AndMissingCacheReadsDisk()
    {
        Write("a.txt", "old");
        // A plain read; its files are what the cache will hold.
        var first = Load(CreateLoader(), false);
        // As FileLoadingManager.SaveFolderCache stores the first read.
        var key = FolderCacheIndex.CreateCacheKey(DateTime.Now);
        _cacheKeys.Add(key);
        // Save returns the number of records stored, which goes into the index entry together with
        // the folder.
        var count = _service.Save(CacheDir, key, first.Files, new FolderCacheSaveOptions
        {
            MaxCacheFileSizeBytes = 1024L * 1024 * 1024,
            MaxExtractedTextLength = 20 * 1024 * 1024,
            MaxTextFileSizeMb = Settings.Default.maxSizeAll
        });
        // Registering the key against the folder is what makes the next non-reload read use the
        // cache.
        _settings.DicReadedFoldersIds.Add(key, (_folder, count));
        Write("a.txt", "new");

        // With reload false and a registered key, the old text comes from the cache even though
        // the file on disk now says new.
        var cached = Load(CreateLoader(), false);
        Assert.Equal(("1", "old", false), (cached.Count, cached.Files.Single().Text, cached.Reload));

        // Reload true bypasses the cache and reads the disk.
        var reloaded = Load(CreateLoader(), true);
        Assert.Equal(("new", true), (reloaded.Files.Single().Text, reloaded.Reload));

        // A missing cache file is read from disk and completes as a reload, so the entry is replaced.
        _service.Delete(CacheDir, key);
        var missing = Load(CreateLoader(), false);
        Assert.Equal(("new", true), (missing.Files.Single().Text, missing.Reload));
    }

    [Fact]
    public void CacheService_SaveKeepsLimits_AndLoadRoundTrips()
    {
        // big is over MaxTextFileSizeMb; the other texts are cut to four characters.
        var files = new List<FileData>
        {
            new FileData("p1", "0123456789"),
            new FileData("big", new string('a', 1024 * 1024 + 1)),
            new FileData("p2", "0123456789"),
            new FileData("p3", "0123456789"),
        };
        var key = FolderCacheIndex.CreateCacheKey(DateTime.Now);
        _cacheKeys.Add(key);

        // Each stored record takes 8 bytes ("p1" and "0123", each with a one-byte length), so 20
        // bytes hold two; "big" is over 1 MB.
        var stored = _service.Save(CacheDir, key, files, new FolderCacheSaveOptions
        {
            MaxCacheFileSizeBytes = 20,
            MaxExtractedTextLength = 4,
            MaxTextFileSizeMb = 1
        });

        // p1 takes 8 bytes, big is skipped, p2 brings the total to 16, and p3 would reach 24, over
        // the limit of 20, so only two records are stored.
        Assert.Equal(2, stored);
        var loaded = _service.Load(CacheDir, key);
        // Order is kept, and the cut text is what comes back.
        Assert.Equal(new[] { ("p1", "0123"), ("p2", "0123") }, loaded.Select(f => (f.FilePath, f.Text)));
        Assert.True(new FileInfo(Path.Combine(CacheDir, key + ".cache")).Length <= 20);
    }

    [Fact]
    public void CacheService_LoadReturnsNull_ForMissingOrTruncatedFile()
    {
        var key = FolderCacheIndex.CreateCacheKey(DateTime.Now);
        _cacheKeys.Add(key);
        // No file exists yet for this key.
        Assert.Null(_service.Load(CacheDir, key));
        // A path of declared length 5 that holds only 2 bytes.
        File.WriteAllBytes(Path.Combine(CacheDir, key + ".cache"), new byte[] { 5, (byte)'a', (byte)'b' });
        // The record runs past the end of the file, and Load gives null rather than a partial
        // list.
        Assert.Null(_service.Load(CacheDir, key));
    }

    [Fact]
    public void CacheIndex_KeysOrderByTime_AndFoldersMatchExactly()
    {
        var now = DateTime.Now;
        var older = FolderCacheIndex.CreateCacheKey(now.AddDays(-1));
        var first = FolderCacheIndex.CreateCacheKey(now);
        // Two keys made for the same instant still differ, and the one made first counts as the
        // older.
        var second = FolderCacheIndex.CreateCacheKey(now);
        Assert.NotEqual(first, second);
        Assert.Equal(older, FolderCacheIndex.FindOldestCacheKey(new[] { second, older, first }));
        Assert.Equal(first, FolderCacheIndex.FindOldestCacheKey(new[] { second, first }));
        // Keys compare as numbers, as SettingsManager orders them, not as strings.
        Assert.Equal("999", FolderCacheIndex.FindOldestCacheKey(new[] { "1000", "999" }));
        // An empty list has no oldest key.
        Assert.Null(FolderCacheIndex.FindOldestCacheKey(new string[0]));

        var entries = new[] { new FolderCacheEntry("1", @"C:\Docs", 3), new FolderCacheEntry("2", @"C:\docs", 4) };
        // The test expects entry 2, whose path equals the argument exactly, not entry 1, which
        // differs only in letter case.
        Assert.Equal("2", FolderCacheIndex.FindByFolder(entries, @"C:\docs").CacheKey);
        // A folder with no entry gives null.
        Assert.Null(FolderCacheIndex.FindByFolder(entries, @"C:\Other"));
    }
}
