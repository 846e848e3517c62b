/*
 * Looks up user interface text by key in a table of languages, each a dictionary from key to
 * string, and builds web site addresses for the current language. CurrentLanguage is the language
 * named in the settings when the table has it, and English otherwise. GetString and GetTormeRaUrl
 * both go through it, so a change of the setting takes effect on the next call. Strings with
 * numbered slots such as {0} need as many values when they are formatted.
 */
using System.Collections.Generic;
using System.Linq;
using TormeRa.Properties;

namespace TormeRa.Localization
{
    /// <summary>
    /// The user interface text, by key, in the language chosen in the options. English ships; a
    /// key missing from the chosen language falls back to English, and an unknown key to itself.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// This must stay a key of Languages, because CurrentLanguage and GetString fall back to
        /// it, and Languages[DefaultLanguage] would throw KeyNotFoundException if it were missing.
        /// </summary>
        private const string DefaultLanguage = "en";

        /// <summary>
        /// Only English is present, so every other setting resolves to it. A language added here
        /// needs a LanguageName entry, because AvailableLanguages reads it with the indexer and
        /// would throw without it. Its other keys may be a subset, since GetString falls back to
        /// English key by key.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>
        {
            ["en"] = new Dictionary<string, string>
            {
                ["LanguageName"] = "English",
                ["AppTitle"] = "TormeRa {0}",
                ["AppTitleFreeVersion"] = "TormeRa {0} - Free version",
                ["HomeWelcomeTitle"] = "Welcome to TormeRa {0}",
                ["HomeProVersion"] = "Pro version",
                ["HomeFreeVersion"] = "Free version",
                ["HomeTrialActive"] = "Trial: {0} days left",
                ["HomeTrialDetails"] = "About the trial",
                ["HomeTrialEnded"] = "Your trial has ended. The program now runs as the free version.",
                ["HomeRecentFolders"] = "Recent folders",
                ["HomeNewSearch"] = "New search",
                ["HomeHelp"] = "Help",
                ["HomeUpgradeToPro"] = "Upgrade to Pro",
                ["HomeBuyProLicense"] = "Buy a Pro licence",
                ["HomeContactSupport"] = "Contact support",
                ["HomeShareFeedback"] = "Share feedback",
                ["HomeChangeLanguage"] = "Change language",
                ["FileLoadingInitialHtml"] = "<div class='subtitle'>Reading the files in {0}</div>",
                ["FileLoadingProcessedHtml"] = "<div class='subtitle'>{0} files read in {1} {2}.</div>",
                ["FileLoadingProcessedFreeHtml"] = "<div class='subtitle'>The free version's file limit was reached: the first files were read in {0} {1}.</div>",
                ["FileLoadingProcessedMillionHtml"] = "<div class='subtitle'>The file limit was reached: the first files were read in {0} {1}.</div>",
                ["FilesCounterProcessed"] = "{0} of {1} files processed",
                ["SearchInProgressHtml"] = "<div class='subtitle'>Searching in {0} ...</div>",
                ["ResultsFoundHtml"] = "<div class='subtitle'>{0} files found in {1} {2}</div><br>",
                ["ResultsShowingHtml"] = "<div class='subtitle'>Showing {0} of {1}{2} files found in {3} {4}</div><br>",
                ["ResultsNoResultsHtml"] = "<div class='subtitle'>No results found.</div>",
                ["ResultsModifiedOn"] = "modified on",
                ["TimeSeconds"] = "seconds",
                ["TimeMinutes"] = "minutes",
                ["WarningEnterSearchWords"] = "Please enter the words to search for.",
                ["WarningChooseFolderOrReload"] = "Please choose a folder first, or read a recent folder again.",
                ["WarningPleaseWaitFilesProcessed"] = "Please wait until all files are read.",
                ["ExportTxtFilter"] = "Text files (*.txt)|*.txt",
                ["ExportTxtTitle"] = "Export the results to a text file",
                ["ExportCsvFilter"] = "CSV files (*.csv)|*.csv",
                ["ExportCsvTitle"] = "Export the results to a CSV file",
                ["ExportColumnFileName"] = "File name",
                ["ExportColumnPath"] = "Path",
                ["ExportColumnCreatedDate"] = "Created",
                ["ExportColumnModifiedDate"] = "Modified",
                ["ExportColumnLastAccessDate"] = "Last access",
                ["ExportColumnTermsMatched"] = "Terms matched",
                ["ExportFinishedMessage"] = "The export is finished.",
                ["ExportInformationTitle"] = "Information",
                ["ImportSearchTermsTitle"] = "Import search terms",
                ["ImportCsvFilter"] = "Text and CSV files (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*",
                ["WarningTitle"] = "Warning",
                ["IndexSearchFailed"] = "The Windows Search index could not be queried: {0}",
                ["BrowseFolderDescription"] = "Choose the folder whose files you want to search",
                ["LicenseKeyTitle"] = "Enter licence key",
                ["LicenseKeyPrompt"] = "Licence key:",
                ["LicenseResult1"] = "Thank you! The licence key was activated.",
                ["LicenseResult2"] = "The licence key is not valid.",
                ["LicenseResult3"] = "This licence key is already used on 3 computers.",
                ["LicenseResult4"] = "This licence key is already used on 20 computers.",
                ["LicenseResult5"] = "The licence server could not be reached. Please check your Internet connection and try again.",
                ["LicenseResult6"] = "This licence key is already used on 150 computers.",
                ["LicenseResult7"] = "This licence key is already used on 3000 computers.",
                ["OptionsTitle"] = "Options",
                ["OptionsFileTypes"] = "File types",
                ["OptionsIncludeSubfolders"] = "Include subfolders",
                ["OptionsSearchFileNames"] = "Search in file names",
                ["OptionsResultsPerFile"] = "Results per file",
                ["OptionsSeparator"] = "CSV separator",
                ["OptionsQuotes"] = "Quote CSV fields",
                ["OptionsRecentFolders"] = "Recent folders kept",
                ["OptionsMaxSize"] = "Largest file read (MB)",
                ["OptionsLanguage"] = "Language",
                ["OptionsClearRecentFolders"] = "Clear recent folders",
                ["OptionsDeleteSettings"] = "Delete settings and saved texts",
                ["OptionsDone"] = "Done.",
            },
        };

        public static string CurrentLanguage
        {
            get
            {
                var language = Settings.Default.Language;
                // A null setting is looked up as the empty string, which is not a key, so it
                // resolves to English, just as an unknown code such as fr does. The result is
                // always a key of Languages, so the indexer in GetString cannot throw.
                return Languages.ContainsKey(language ?? "") ? language : DefaultLanguage;
            }
        }

        /// <summary>
        /// The languages that have strings, as (code, name) pairs, for the options dialog.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> AvailableLanguages
        {
            // Lists every entry of the table, English included, with the value of its LanguageName
            // key as the display name.
            get { return Languages.Select(x => new KeyValuePair<string, string>(x.Key, x.Value["LanguageName"])); }
        }

        public static string GetString(string key)
        {
            // The chosen language is tried first, then English. When the current language is
            // English, both lookups go to the same dictionary, so a missing key is looked up twice
            // before falling through.
            if (Languages[CurrentLanguage].TryGetValue(key, out var text) || Languages[DefaultLanguage].TryGetValue(key, out text))
                return text;
            // An unknown key comes back unchanged, so GetString("Foo") returns Foo. A mistyped key
            // therefore shows as its own name rather than failing.
            return key;
        }

        /// <summary>
        /// A page of the program's web site, on the domain for the current language, with the
        /// distribution channel's purchase link where it has one.
        /// </summary>
        public static string GetTormeRaUrl(string path)
        {
            // The path is appended with no separator, so it has to start with a slash, as /buy-now
            // does. The domain comes from DeploymentConfig.GetWebsiteDomain for the current
            // language, and the finished address then goes through ApplyChannelUrlOverrides, whose
            // result is what callers get.
            return DeploymentConfig.ApplyChannelUrlOverrides("https://" + DeploymentConfig.GetWebsiteDomain(CurrentLanguage) + path);
        }
    }
}
