/*
 * Decides whether the application is licensed and can activate a license key online.
 * ValidateLicenseKey first checks the signed token stored in application settings offline through
 * LicenseTokenValidator; only if that fails and a key is stored does it probe connectivity and
 * call ActivateLicenseKey. Activation sends the key to the activation URL, maps fixed reply
 * strings to numeric codes, and otherwise treats the reply as a token that must validate before it
 * and the key are saved to settings. Connectivity and activation steps write diagnostics through
 * LogToFile, so logFile must be set before these methods run.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SeekFast.Licensing;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace TormeRa
{
    public class FastSecurity
    {
        /// <summary>
        /// Path that LogToFile appends to; FileStream throws if it is null.
        /// </summary>
        public string logFile;
        /// <summary>
        /// Substitution table for SimpleEncrypt and SimpleDecrypt: position i here pairs with
        /// position i in alphabet, so both strings need equal length (36 each) and distinct
        /// characters for one method to undo the other.
        /// </summary>
        string encryptKey = "JQ5UEKGZ93AY1FMORDTXCH246IPSBW0LN8V7";
        string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        /// <summary>
        /// Used both to check a token (CheckLicenseToken) and to read its payload
        /// (GetLicenseTokenPayload).
        /// </summary>
        private readonly LicenseTokenValidator _licenseTokenValidator = new LicenseTokenValidator();
        private Random random = new Random();

        /// <summary>
        /// Check if the license is activated. If not, try to activate it.
        /// returns 0 = no license, 1 = valid
        /// </summary>
        public int CheckLicense()
        {
            // Same 0/1 result as ValidateLicenseKey, so it may trigger an online reactivation.
            int retval = ValidateLicenseKey();
            return retval;
        }

        /// <summary>
        /// Returns the body as a string for HTTP 200 and an empty string for other non-throwing
        /// statuses; exceptions from GetResponse reach the caller.
        /// </summary>
        private string GetResponseFromUrl(string urlAddress)
        {
            string retval = "";

            var request = (HttpWebRequest)WebRequest.Create(urlAddress);
            var response = (HttpWebResponse)request.GetResponse();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var receiveStream = response.GetResponseStream();
                StreamReader readStream = null;

                // Honors the charset the server declares and otherwise lets StreamReader use its
                // default decoding.
                if (string.IsNullOrWhiteSpace(response.CharacterSet))
                    readStream = new StreamReader(receiveStream);
                else
                    readStream = new StreamReader(receiveStream, Encoding.GetEncoding(response.CharacterSet));

                retval = readStream.ReadToEnd();

                response.Close();
                readStream.Close();
            }
            return retval;
        }
        public int ActivateLicenseKey(string licenseKey)
        {
            // Result codes: 1 activated, 2 wrong key or token that fails validation, 3, 4, 6 and 7
            // for the used_3, used_20, used_150 and used_3000 replies, 5 when the connectivity
            // probe fails.
            int retVal = 5;

            if (CheckInternetConnection() != 1)
                return 5;

            // The key and version are URL-encoded, so dashes or other reserved characters in a key
            // reach the server intact.
            string url = DeploymentConfig.LicenseActivationUrl
                + "?license=" + WebUtility.UrlEncode(licenseKey)
                + "&os=1&app_version=" + WebUtility.UrlEncode("7.4");
            
            string licenseInfo = GetResponseFromUrl(url);

            if (licenseInfo == "wrong_license")
                return 2;
            else if (licenseInfo == "used_3")
                return 3;
            else if (licenseInfo == "used_20")
                return 4;
            else if (licenseInfo == "used_150")
                return 6;
            else if (licenseInfo == "used_3000")
                return 7;
            else
            {
                // Any reply not in the list above, including an empty one, is treated as a token;
                // surrounding whitespace or a trailing newline would otherwise break validation.
                licenseInfo = licenseInfo.Trim();
                if (!StoreLicenseToken(licenseInfo, licenseKey))
                    return 2;
                retVal = 1;
            }
            return retVal;
        }

        /// <summary>
        /// Returns 1 if the check endpoint can be opened and 0 on any exception.
        /// </summary>
        private int CheckInternetConnectionOld()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(DeploymentConfig.SiteBaseUrl + "/sec_832"))
                    return 1;

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs staged checks and returns 0 at the first failure, logging the reason: an active
        /// network interface, DNS resolution of the check host, a TCP connection to port 443 within
        /// 3 seconds, then an HTTP GET that must return 200 or 204; only then it logs the elapsed
        /// time and returns 1.
        /// </summary>
        private int CheckInternetConnection()
        {
            string connectivityCheckUrl = DeploymentConfig.ConnectivityCheckUrl;
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    LogToFile("Connectivity: No active network");
                    return 0;
                }

                var host = new Uri(connectivityCheckUrl).Host;
                IPAddress[] addresses;
                try
                {
                    addresses = Dns.GetHostAddresses(host);
                    if (addresses.Length == 0)
                    {
                        LogToFile("Connectivity: DNS returned zero addresses for " + host);
                        return 0;
                    }
                }
                catch (SocketException ex)
                {
                    LogToFile($"Connectivity: DNS error {ex.SocketErrorCode}: {ex.Message}");
                    return 0;
                }

                // Prefers an IPv4 address and falls back to the first address of any family.
                var ip = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];

                using (var tcp = new TcpClient())
                {
                    // Wait returns false when 3 seconds pass first; the socket is disposed when
                    // the using block ends, since it only proves reachability.
                    if (!tcp.ConnectAsync(ip, 443).Wait(TimeSpan.FromSeconds(3)))
                    {
                        LogToFile($"Connectivity: TCP 443 timeout to {ip}");
                        return 0;
                    }
                    if (!tcp.Connected)
                    {
                        LogToFile($"Connectivity: TCP 443 did not connect to {ip}");
                        return 0;
                    }
                }

                // Appends the current Unix time in seconds as a query value so caches and proxies
                // cannot answer with a stored reply.
                var checkUrl = connectivityCheckUrl + "?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var request = (HttpWebRequest)WebRequest.Create(checkUrl);
                request.Method = "GET";
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;
                // Redirects are not followed so that a captive portal answering with 3xx is
                // reported as failure instead of its page being taken as success.
                request.AllowAutoRedirect = false;
                request.UserAgent = "SeekFast/ConnectivityCheck";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                // Uses the system proxy with the logged-in user's credentials so that the probe
                // goes through the same proxy as other requests.
                request.Proxy = WebRequest.DefaultWebProxy;
                if (request.Proxy != null)
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;

            
                // Proxy description is used only in the success log; errors while reading it are
                // ignored so that they cannot fail the check.
                string proxyInfo = "none";
                try
                {
                    var uri = request.Proxy?.GetProxy(new Uri(checkUrl));
                    if (uri != null && !uri.Equals(new Uri(checkUrl)))
                        proxyInfo = uri.ToString();
                }
                catch { /* ignore */ }

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        int code = (int)response.StatusCode;
                        // Only 200 and 204 count as connected; 3xx, 407 and any other status
                        // return 0 with a specific log line.
                        if (code == 204 || code == 200)
                        {
                            LogToFile($"Connectivity: OK - {sw.Elapsed.TotalMilliseconds:F0} ms - IP: {ip} - Proxy: {proxyInfo}");
                            return 1;
                        }
                        else if (code >= 300 && code < 400)
                        {
                            LogToFile($"Connectivity: Unexpected redirect ({code}) - possible captive portal or middle proxy");
                            return 0;
                        }
                        else if (code == 407)
                        {
                            LogToFile("Connectivity: Proxy requires authentication (HTTP 407)");
                            return 0;
                        }
                        else
                        {
                            LogToFile($"Connectivity: HTTP error {code}");
                            return 0;
                        }
                    }
                }
                catch (WebException wex)
                {
                    // Error statuses are translated into readable log reasons; every path through
                    // this handler returns 0.
                    if (wex.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        LogToFile("Connectivity: DNS name resolution failure");
                        return 0;
                    }
                    else if (wex.Status == WebExceptionStatus.ConnectFailure)
                    {
                        LogToFile("Connectivity: Connect failure - port 443 blocked or proxy issue");
                        return 0;
                    }
                    else if (wex.Status == WebExceptionStatus.SecureChannelFailure || wex.Status == WebExceptionStatus.TrustFailure)
                    {
                        LogToFile("Connectivity: TLS/SSL handshake failed (certificate/protocol)");
                        return 0;
                    }
                    else if (wex.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                    {
                        LogToFile("Connectivity: Proxy name resolution failure");
                        return 0;
                    }
                    else if (wex.Status == WebExceptionStatus.RequestProhibitedByProxy)
                    {
                        LogToFile("Connectivity: Request prohibited by proxy policy");
                        return 0;
                    }
                    else if (wex.Status == WebExceptionStatus.ConnectFailure || wex.Status == WebExceptionStatus.Timeout)
                    {
                        // possible proxy problems
                        if (request.Proxy != null)
                        {
                            LogToFile($"Connectivity: Proxy connection failure or timeout via {request.Proxy.GetProxy(new Uri(checkUrl))}");
                            return 0;
                        }
                    }

                    if (wex.Status == WebExceptionStatus.Timeout)
                    {
                        LogToFile("Connectivity: HTTP timeout");
                        return 0;
                    }

                    // HttpWebRequest reports error statuses as exceptions, so proxy authentication
                    // (407) is also checked on the attached response.
                    var httpResponse = wex.Response as HttpWebResponse;
                    if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        LogToFile("Connectivity: Proxy requires authentication (HTTP 407)");
                        return 0;
                    }

                    LogToFile($"Connectivity: Request failed: {wex.Status} - {wex.Message}");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LogToFile($"Connectivity: Unexpected error: {ex.GetType().Name} - {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Saves nothing unless the token validates, so settings never hold a token that failed
        /// CheckLicenseToken.
        /// </summary>
        private bool StoreLicenseToken(string licenseToken, string licenseKey)
        {
            if (CheckLicenseToken(licenseToken) != 1)
                return false;

            var payload = GetLicenseTokenPayload(licenseToken);

            Properties.Settings.Default.LicenseToken = licenseToken;
            // The key inside the token payload wins; the typed key is stored only when the
            // payload's licenseKey is empty or missing.
            Properties.Settings.Default.KeyLicense = string.IsNullOrWhiteSpace((string)payload["licenseKey"])
                ? licenseKey
                : (string)payload["licenseKey"];
            Properties.Settings.Default.ProductId = "signed-token";
            Properties.Settings.Default.Save();

            return true;
        }

        /// <summary>
        /// Any exception from the validator, such as for a null or malformed token, counts as
        /// invalid (0).
        /// </summary>
        private int CheckLicenseToken(string licenseToken)
        {
            try
            {
                return _licenseTokenValidator.IsValidActiveToken(licenseToken) ? 1 : 0;
            }
            catch
            {
                return 0;
            }
        }

        private JObject GetLicenseTokenPayload(string licenseToken)
        {
            return _licenseTokenValidator.GetPayload(licenseToken);
        }


        /// <summary>
        /// Testing the encryption of the keys.
        /// </summary>
        void GenerateKeys()
        {
            // Logs the SHA-256 form of each listed key through Encrypt.
            string[] licenseInfo = { "XXXXX-XXXXX-XXXXX-XXXXX" };

            foreach (string s in licenseInfo)
            {
                string l = Encrypt(s);
                LogToFile(l);
            }
        }


        // returns 0 - no license. 1 - ok.
        public int ValidateLicenseKey()
        {
            // The stored token is checked first and needs no network, so a valid token returns 1
            // offline.
            string licenseToken = Properties.Settings.Default.LicenseToken;
            if (CheckLicenseToken(licenseToken) == 1)
                return 1;

            string licenseKey = Properties.Settings.Default.KeyLicense;
            // Reactivation runs only with a stored key and a working connection; every activation
            // code other than 1 collapses to 0.
            if (!string.IsNullOrWhiteSpace(licenseKey) && CheckInternetConnection() == 1)
                return ActivateLicenseKey(licenseKey) == 1 ? 1 : 0;
            
            return 0;
        }

        #region EDIT BELOW HERE AT YOUR OWN RISK

        /// <summary>
        /// Encrypt the key using SHA256
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string Encrypt(string text)
        {
            // One-way SHA-256 hash of the UTF-8 bytes: the result is always 44 Base64 characters
            // and cannot be turned back into the key.
            byte[] enc = UTF8Encoding.UTF8.GetBytes(text);
            enc = new SHA256Managed().ComputeHash(enc);
            return Convert.ToBase64String(enc);
        }
        public string SimpleEncrypt(string text)
        {
            string retval = "";

            foreach (char c in text)
            {
                // Replaces each character by the encryptKey character at its alphabet position;
                // characters outside alphabet, such as lowercase letters, take position 1 and so
                // encrypt like 'B'.
                int p = alphabet.IndexOf(c);
                if (p == -1) p = 1;
                if (p >= encryptKey.Length) p = 2;

                char ch = encryptKey[p];
                retval += ch.ToString();
            }
            return retval;
        }

        public string SimpleDecrypt(string text)
        {
            string retval = "";

            foreach (char c in text)
            {
                // Inverse lookup of SimpleEncrypt; characters not in encryptKey become
                // alphabet[1], 'B', so text with such characters does not survive a round trip.
                int p = encryptKey.IndexOf(c);
                if (p == -1) p = 1;
                if (p >= alphabet.Length) p = 2;

                char ch = alphabet[p];
                retval += ch.ToString();
            }
            return retval;
        }

        protected void LogToFile(string logText)
        {
            // Opens, appends one UTF-8 line and closes the file on each call, so no handle stays
            // open between log entries.
            using (StreamWriter s = new StreamWriter(
                new FileStream(logFile, FileMode.Append, FileAccess.Write), Encoding.UTF8))
            {
                s.WriteLine("{0}", logText);
            }
        }

        #endregion
    }
}
