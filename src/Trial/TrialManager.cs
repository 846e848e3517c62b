using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace TormeRa.Trial
{
    /// <summary>
    /// Decides Pro, Trial or Free at each launch. The trial starts on the first run without a state
    /// file, and the file keeps its start, the latest time seen, whether it ended and how many
    /// launches since then showed the "trial ended" note.
    /// </summary>
    public class TrialManager
    {
        private readonly string _stateFilePath;
        private readonly Func<DateTime> _utcNow;

        public TrialManager() : this(Constants.TRIAL_FILE_PATH, () => DateTime.UtcNow)
        {
        }

        public TrialManager(string stateFilePath, Func<DateTime> utcNow)
        {
            _stateFilePath = stateFilePath;
            _utcNow = utcNow;
        }

        public TrialEvaluationResult Evaluate(bool hasValidLicense)
        {
            if (hasValidLicense)
                return new TrialEvaluationResult { Mode = AppMode.Pro };
            var result = new TrialEvaluationResult { Mode = AppMode.Free };
            if (Constants.ENABLE_FREE_TRIAL != 1)
                return result;

            DateTime now = _utcNow();
            DateTime start = now, lastSeen = now;
            bool ended = false;
            int notesShown = 0;
            bool firstRun = !File.Exists(_stateFilePath);
            if (!firstRun)
            {
                try
                {
                    var state = JObject.Parse(File.ReadAllText(_stateFilePath));
                    start = (DateTime)state["trialStart"];
                    lastSeen = (DateTime)state["lastSeen"];
                    ended = (bool)state["ended"];
                    notesShown = (int)state["expiredNotesShown"];
                }
                catch (Exception)
                {
                    // A damaged or unreadable file ends the trial, so removing its content cannot
                    // start a new one.
                    ended = true;
                }
            }

            TimeSpan left = start.AddDays(Constants.TRIAL_DURATION_DAYS) - now;
            if (now < lastSeen.AddMinutes(-Constants.CLOCK_ROLLBACK_TOLERANCE_MINUTES) || left <= TimeSpan.Zero)
                ended = true;

            if (!ended)
            {
                result.Mode = AppMode.Trial;
                // Whole days, rounded up so that the first run shows the full duration; a clock set
                // back within the tolerance cannot show more.
                result.DaysRemaining = Math.Min(Constants.TRIAL_DURATION_DAYS, (int)Math.Ceiling(left.TotalDays));
            }
            else if (notesShown < Constants.POST_TRIAL_MESSAGE_LAUNCHES)
            {
                notesShown++;
                result.ShowExpiredMessage = true;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_stateFilePath));
                // The latest time seen never moves back, so small rollbacks cannot add up.
                File.WriteAllText(_stateFilePath, new JObject
                {
                    ["trialStart"] = start,
                    ["lastSeen"] = now > lastSeen ? now : lastSeen,
                    ["ended"] = ended,
                    ["expiredNotesShown"] = notesShown
                }.ToString());
            }
            catch (Exception)
            {
                // A trial that cannot be recorded would start afresh at every launch.
                if (firstRun)
                    return new TrialEvaluationResult { Mode = AppMode.Free };
            }
            return result;
        }
    }
}
