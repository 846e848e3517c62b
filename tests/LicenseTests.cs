/*
 * Checks the trial clock and the licence token rules with an injected clock and a state file in a
 * per-test temporary folder, so no real time or user file is involved. Each Launch builds a fresh
 * TrialManager over the same file, so trial state carries from one launch to the next only through
 * that file.
 */
using SeekFast.Licensing;
using System;
using System.IO;
using System.Text;
using TormeRa;
using TormeRa.Trial;
using Xunit;

public class LicenseTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "LicenseTests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A fixed UTC start; every launch time is this value plus an offset.
    /// </summary>
    private static readonly DateTime T0 = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

    public void Dispose()
    {
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Base64url as tokens use it: no padding, with '-' and '_' in place of '+' and '/'.
    /// </summary>
    private static string B64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    private static string B64Url(string s) => B64Url(Encoding.UTF8.GetBytes(s));

    // A well-formed token whose payload claims an active licence but whose signature is not the vendor's.
    internal static readonly string ForgedToken = B64Url("{\"status\":\"active\",\"licenseKey\":\"K\"}") + "." + B64Url(new byte[256]);

    /// <summary>
    /// Each call stands for one program start at the time given.
    /// </summary>
    private TrialEvaluationResult Launch(DateTime now) =>
        new TrialManager(Path.Combine(_dir, "sub", "runtime.dat"), () => now).Evaluate(false);

    [Fact]
    public void TrialLastsSevenDaysThenNoteShowsForSevenLaunches()
    {
        var first = Launch(T0);
        Assert.Equal(AppMode.Trial, first.Mode);
        Assert.Equal(7, first.DaysRemaining);

        // One tick before seven days the trial still runs, and its last day counts as 1, not 0.
        var lastMoment = Launch(T0.AddDays(7).AddTicks(-1));
        Assert.Equal(AppMode.Trial, lastMoment.Mode);
        Assert.Equal(1, lastMoment.DaysRemaining);

        // Each of the seven launches after the end shows the note; the eighth, at day 30, no
        // longer does.
        for (int i = 0; i < 7; i++)
        {
            var ended = Launch(T0.AddDays(7).AddHours(i));
            Assert.Equal(AppMode.Free, ended.Mode);
            Assert.True(ended.ShowExpiredMessage);
        }
        var later = Launch(T0.AddDays(30));
        Assert.Equal(AppMode.Free, later.Mode);
        Assert.False(later.ShowExpiredMessage);
    }

    [Theory]
    [InlineData(4, AppMode.Trial)]
    [InlineData(6, AppMode.Free)]
    public void ClockSetBackBeyondToleranceEndsTrialForGood(int minutesBack, AppMode expected)
    {
        // Records a latest-seen time of day 1.
        Launch(T0.AddDays(1));

        // Going back 4 minutes is tolerated. Going back 6 minutes ends the trial, and a correct
        // clock at day 2 does not bring it back.
        Assert.Equal(expected, Launch(T0.AddDays(1).AddMinutes(-minutesBack)).Mode);
        Assert.Equal(expected, Launch(T0.AddDays(2)).Mode);
    }

    [Fact]
    public void CorruptStateFileEndsTrialInsteadOfRestartingIt()
    {
        string path = Path.Combine(_dir, "sub", "runtime.dat");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Truncated JSON, so the file cannot be parsed.
        File.WriteAllText(path, "{\"trialStart\":");

        var result = Launch(T0);

        // An unreadable state counts as an ended trial, not a new one, and shows the note.
        Assert.Equal(AppMode.Free, result.Mode);
        Assert.True(result.ShowExpiredMessage);
        Assert.Equal(AppMode.Free, Launch(T0.AddDays(1)).Mode);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("eyJzdGF0dXMiOiJhY3RpdmUifQ")]           // no dot, no signature
    [InlineData("eyJzdGF0dXMiOiJhY3RpdmUifQ.")]          // unsigned
    [InlineData("!!not-base64!!.AAAA")]                  // bad base64
    [InlineData("bm90IGpzb24.AAAA")]                     // payload is not JSON
    [InlineData("forged")]                               // active payload, signature not the vendor's
    public void TokenNotSignedByVendorIsRejected(string token)
    {
        // The forged token is built at run time, so the test case passes a marker word in its
        // place.
        if (token == "forged")
            token = ForgedToken;
        bool accepted;
        try { accepted = new LicenseTokenValidator().IsValidActiveToken(token); }
        catch (Exception) { accepted = false; }   // FastSecurity counts an exception as invalid too
        Assert.False(accepted);
    }
}
