namespace TormeRa.Trial
{
    // SKELETON: to be written (issue 7).
    public enum AppMode { Pro, Trial, Free }

    public class TrialEvaluationResult
    {
        public AppMode Mode { get; set; }
        public int DaysRemaining { get; set; }
        public bool ShowExpiredMessage { get; set; }
    }

    public class TrialManager
    {
        public TrialEvaluationResult Evaluate(bool hasValidLicense)
        {
            throw new System.NotImplementedException();
        }
    }
}
