/*
 * Sets the app's license level from a key check and a trial evaluation, and applies it to the
 * window title and the loader's file limit. CheckLicense asks FastSecurity first and passes its
 * answer to TrialManager, and the mode that comes back decides the rest. Pro and Trial both set
 * AppLicense to 1 and lift the limit, while any other mode sets 0 and the free title.
 * LicenseKeyCompleted switches straight to Pro without checking again.
 */
using System.Windows.Forms;
using TormeRa.Localization;
using TormeRa.Properties;
using TormeRa.Trial;

namespace TormeRa.Managers
{
    /// <summary>
    /// Manages license validation and counter
    /// </summary>
    public class LicenseManager
    {
        private readonly FastSecurity _fastSecurity;
        private readonly Form _mainForm;
        private readonly FileLoader _fileLoader;
        private readonly TrialManager _trialManager;

        public int AppLicense { get; private set; }
        public int CounterWrongLicense { get; set; }
        public AppMode CurrentMode { get; private set; }
        public TrialEvaluationResult LastTrialResult { get; private set; }

        public LicenseManager(Form mainForm, FileLoader fileLoader, string logFile)
        {
            _mainForm = mainForm;
            _fileLoader = fileLoader;
            _fastSecurity = new FastSecurity { logFile = logFile };
            _trialManager = new TrialManager();
            CounterWrongLicense = 0;
        }

        public void CheckLicense()
        {
            // The FastSecurity value only feeds hasValidLicense; the switch below sets AppLicense
            // again in every case.
            AppLicense = _fastSecurity.CheckLicense();

            bool hasValidLicense = (AppLicense == 1);
            LastTrialResult = _trialManager.Evaluate(hasValidLicense);
            CurrentMode = LastTrialResult.Mode;

            switch (CurrentMode)
            {
                case AppMode.Pro:
                    AppLicense = 1;
                    ActivateFullVersion();
                    break;
                case AppMode.Trial:
                    // Trial gets the same title, file limit and AppLicense value as Pro.
                    AppLicense = 1;
                    ActivateTrialVersion(LastTrialResult.DaysRemaining);
                    break;
                default:
                    // Any mode other than Pro or Trial lands here, and the loader's file limit and
                    // flag are left as they are.
                    AppLicense = 0;
                    _mainForm.Text = string.Format(Localization.LocalizationManager.GetString("AppTitleFreeVersion"), Constants.APP_VERSION);
                    break;
            }
        }

        public int ActivateLicenseKey(string licenseKey)
        {
            // Returns FastSecurity's result unchanged. Switching to Pro is a separate step, done
            // by LicenseKeyCompleted.
            return _fastSecurity.ActivateLicenseKey(licenseKey);
        }

        /// <summary>
        /// Sets Pro state without asking FastSecurity or TrialManager again.
        /// </summary>
        public void LicenseKeyCompleted()
        {
            AppLicense = 1;
            CurrentMode = AppMode.Pro;
            LastTrialResult = new TrialEvaluationResult { Mode = AppMode.Pro };
            ActivateFullVersion();

            // Update form's appLicense field
            if (_mainForm is Form1 form1)
            {
                // SearchManager reads the license from Form1.mainForm.appLicense, so the value is
                // copied there as well.
                form1.appLicense = 1;
            }
        }

        private void ActivateFullVersion()
        {
            _mainForm.Text = string.Format(Localization.LocalizationManager.GetString("AppTitle"), Constants.APP_VERSION);
            // Lifts the loader's file limit to 10000000 and clears its limit-reached flag.
            _fileLoader.maxFiles = 10000000;
            _fileLoader.isFreeVersionLimitReached = false;
        }

        private void ActivateTrialVersion(int daysRemaining)
        {
            _mainForm.Text = string.Format(Localization.LocalizationManager.GetString("AppTitle"), Constants.APP_VERSION);
            _fileLoader.maxFiles = 10000000;
            _fileLoader.isFreeVersionLimitReached = false;
        }

        public bool IsFullVersion()
        {
            return AppLicense == 1;
        }
    }
}
