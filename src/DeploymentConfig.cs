/*
 * Works out where the application points users and downloads: the site domain, purchase link,
 * license activation, connectivity check, update manifest and setup package URLs. The distribution
 * channel is fixed to "standard", so the reseller branches never match: IsResellerBuild is false,
 * PurchaseUrl and DistributorName are null, and ApplyChannelUrlOverrides returns its input
 * unchanged. The region comes from the InstallerInitialLanguage registry value. That value is read
 * again on every property access, with no caching, trying the current user hive first and then the
 * local machine hive in its 64-bit and then its 32-bit view.
 */
namespace TormeRa
{
    using System;
    using Microsoft.Win32;

    internal static class DeploymentConfig
    {
        private const string RegistryPath = @"Software\Normevel soft\SeekFast";
        private const string GlobalDomain = "product-site.example";
        private const string ChinaDomain = "product-site-cn.example";
        private const string MelvevanPurchaseUrl = "https://reseller-one.example/";
        private const string CjPurchaseUrl = "https://product-site-cn.example/reseller-buy.php?channel=cj&platform=windows";

        public static string DistributionChannel
        {
            get { return "standard"; }
        }

        public static bool IsResellerBuild
        {
            get
            {
                // Case-insensitive, so any channel other than "standard", in any letter case,
                // counts as a reseller build.
                return !string.Equals(DistributionChannel, "standard", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static string PurchaseUrl
        {
            get
            {
                if (string.Equals(DistributionChannel, "melvevan", StringComparison.OrdinalIgnoreCase))
                {
                    return MelvevanPurchaseUrl;
                }
                if (string.Equals(DistributionChannel, "cj", StringComparison.OrdinalIgnoreCase))
                {
                    return CjPurchaseUrl;
                }
                return null;
            }
        }

        public static string DistributorName
        {
            get
            {
                if (string.Equals(DistributionChannel, "melvevan", StringComparison.OrdinalIgnoreCase))
                {
                    return "Reseller One";
                }
                if (string.Equals(DistributionChannel, "cj", StringComparison.OrdinalIgnoreCase))
                {
                    return "Reseller Two Software";
                }
                return null;
            }
        }

        public static bool IsChinaInstallation
        {
            // A missing value or a failed registry read yields null, and string.Equals then
            // returns false, so the global domain is used.
            get { return string.Equals(GetRegistryValue("InstallerInitialLanguage"), "zh-CN", StringComparison.OrdinalIgnoreCase); }
        }

        public static string SiteBaseUrl
        {
            get { return "https://" + SiteDomain; }
        }

        public static string SiteDomain
        {
            get { return IsChinaInstallation ? ChinaDomain : GlobalDomain; }
        }

        public static string GetWebsiteDomain(string languageCode)
        {
            // Picks the China domain when either the installation or the given language code is
            // zh-CN; a null languageCode simply fails its comparison.
            return !IsChinaInstallation && !string.Equals(languageCode, "zh-CN", StringComparison.OrdinalIgnoreCase)
                ? GlobalDomain
                : ChinaDomain;
        }

        public static string ApplyChannelUrlOverrides(string value)
        {
            // When no channel purchase link exists, as with the "standard" channel, the text is
            // returned untouched without running the regex.
            if (string.IsNullOrEmpty(PurchaseUrl) || string.IsNullOrEmpty(value))
            {
                return value;
            }

            return System.Text.RegularExpressions.Regex.Replace(
                value,
                @"https://(?:www\.)?(?:product-site\.example(?:/(?:bg|de|fr|es|pt|kr|cn))?|product-site-cn\.example)/buy-now/?",
                PurchaseUrl,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static string LicenseActivationUrl
        {
            get { return SiteBaseUrl + "/sec_832/sec_process.php"; }
        }

        public static string ConnectivityCheckUrl
        {
            get { return SiteBaseUrl + "/sec_832/index.php"; }
        }

        public static string UpdateVersionUrl
        {
            get { return SiteBaseUrl + "/files_933/seekfast_current_version.xml"; }
        }

        public static string GetSetupDownloadUrl(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            // Example: version " 7.4 " on a non-China install gives SiteBaseUrl +
            // "/files_933/SeekFast_Setup_7.4.msi".
            var prefix = IsChinaInstallation ? "SeekFast_Setup_CN_" : "SeekFast_Setup_";
            var fileName = prefix + version.Trim() + ".msi";
            return SiteBaseUrl + "/files_933/" + fileName;
        }

        private static string GetRegistryValue(string name)
        {
            // A value that is empty or only whitespace is treated as missing, so the next location
            // is tried.
            var value = GetRegistryValueFromCurrentUser(name);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            value = GetRegistryValueFromLocalMachine(name, RegistryView.Registry64);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return GetRegistryValueFromLocalMachine(name, RegistryView.Registry32);
        }

        private static string GetRegistryValueFromCurrentUser(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath, false))
                {
                    // A value stored as a non-string type, such as a DWORD, becomes null through
                    // the as cast.
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch
            {
                // Any exception during the read, such as denied access, is reported as a missing
                // value.
                return null;
            }
        }

        private static string GetRegistryValueFromLocalMachine(string name, RegistryView registryView)
        {
            try
            {
                // The explicit view lets the caller read the 64-bit and 32-bit local machine trees
                // separately, whatever the bitness of the process.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var key = baseKey.OpenSubKey(RegistryPath, false))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
