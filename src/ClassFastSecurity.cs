/*
 * Activates and checks a license. Keys longer than 25 characters are split locally into a prefix
 * and a product id. Shorter keys are sent to a license server, which replies with either an error
 * word or a product id. Both paths pass the product id to CheckControlKey and save the id and key
 * in the application settings only when it returns 1. Results are integer codes: 1 success, 2
 * wrong key, 3 and 4 server-reported reuse, 5 no connection.
 */
using EPocalipse.IFilter;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace TormeRa
{
    partial class ClassFastSecurity
    {
        public string logFile;
        /// <summary>
        /// Passes ValidateLicenseKey's code through unchanged.
        /// </summary>
        public int CheckLicense()
        {
            int checkLicense = ValidateLicenseKey();
            return checkLicense;
        }
        private string GetResponseFromUrl(string urlAddress)
        {
            // Stays empty when the status is not OK, so callers get neither an error word nor a
            // product id.
            string result = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlAddress);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                Stream receiveStream = response.GetResponseStream();
                StreamReader readStream = null;

                // Uses the charset from the response headers when one is given, otherwise
                // StreamReader's default encoding.
                if (string.IsNullOrWhiteSpace(response.CharacterSet))
                    readStream = new StreamReader(receiveStream);
                else
                    readStream = new StreamReader(receiveStream, Encoding.GetEncoding(response.CharacterSet));

                result = readStream.ReadToEnd();

                response.Close();
                readStream.Close();
            }
            return result;
        }
        public int ActivateLicenseKey(string licenseKey)
        {
            // Length alone picks the path, so keys of 26 or more characters never contact the
            // server.
            if (licenseKey.Length > 25)
            {
                int checkOfflineProductId = CheckOfflineProductId(licenseKey);
                return checkOfflineProductId;
            }
            int checkInternetConnection = CheckInternetConnection();
            if (checkInternetConnection != 1)
            {
                return 5; // no internet connection
            }
            string urlRegister = "https://license.example/sec_832/sec_process.php?license=" + licenseKey;
            string productId = GetResponseFromUrl(urlRegister);
            if (productId == "wrong_license")
            {
                return 2; // wrong license
            }
            if (productId == "used_3")
            {
                return 3; // wrong license third time
            }
            if (productId == "used_20")
            {
                return 4; // his license was used over 20 times
            }
            // Any reply other than the three error words is treated as a product id and must pass
            // CheckControlKey before anything is saved.
            int checkControlKey = CheckControlKey(productId);
            if (checkControlKey != 1)
            {
                return 2; // wrong license
            }
            string newProductId = productId;
            Properties.Settings.Default.ProductId = newProductId;
            Properties.Settings.Default.KeyLicense = licenseKey;
            Properties.Settings.Default.Save();
            return 1;
        }
        private int CheckOfflineProductId(string compoundLicense)
        {
            string prefix, productId;
            try
            {
                prefix = compoundLicense.Substring(0, 17);
                // Characters 0 to 16 form the prefix and 18 to 40 the product id, skipping index
                // 17. A key shorter than 41 characters, for example 30, throws here and yields 2.
                productId = compoundLicense.Substring(18, 23);
            }
            catch (Exception)
            {
                return 2; // wrong bigger than 25 license
            }
            int checkControlKey = CheckControlKey(productId);
            if (checkControlKey != 1)
            {
                return 2; // wrong license
            }
            string newProductId = productId;
            Properties.Settings.Default.ProductId = newProductId;
            // Only the 17-character prefix, not the whole compound key, is stored as KeyLicense.
            Properties.Settings.Default.KeyLicense = prefix;
            Properties.Settings.Default.Save();
            return 1;
        }
        private int CheckInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Success only means the server answered, since the stream is never read. Any
                    // exception counts as no connection.
                    using (var stream = client.OpenRead("https://license.example/sec_832"))
                    {
                        return 1;
                    }
                }
            }
            catch
            {
                return 0;
            }
        }
    }
}
