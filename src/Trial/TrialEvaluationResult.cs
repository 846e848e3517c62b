namespace TormeRa.Trial
{
    /// <summary>
    /// The outcome of one launch's trial evaluation, shown on the home page.
    /// </summary>
    public class TrialEvaluationResult
    {
        public AppMode Mode { get; set; }
        public int DaysRemaining { get; set; }
        public bool ShowExpiredMessage { get; set; }
    }
}
