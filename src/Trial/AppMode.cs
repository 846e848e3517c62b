namespace TormeRa.Trial
{
    /// <summary>
    /// What the start's licence check unlocks: Pro and Trial get the full version, Free the limits.
    /// </summary>
    public enum AppMode { Pro, Trial, Free }
}
