using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Text;

namespace SeekFast.Licensing
{
    /// <summary>
    /// Checks a licence token "&lt;base64url payload JSON&gt;.&lt;base64url RSA-SHA256 signature&gt;"
    /// against the vendor's public key. Only the public key is held here, so tokens can be verified
    /// but not made.
    /// </summary>
    public class LicenseTokenValidator
    {
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>qsQ1MTTz4Z+7biFZkHoH8lPsfig7JbxkpwrZZrA2M7AxnXuL6NoU8bEiXuTFZoCR6tjVds038ZMmgFvJ9TR2gCGLhTqdoMgl9gjEZEcqHCtw7NgFILvHd+CAfcPG7iRGuwHLPE1mOd8YQSS8ZcyEWfukcwUGOriLIZ+J9MsMI5SnyJO/5j7cJWabUPz2anpt9VHJu184bPvfz3Z1lhS80Fq0lekceWTHLMrzHSjL+JC+vTAJlnRMFaP3kQ1vztbvjs9p21nt6DNM/ACAgzPKRCiDn8tRoSc7UTXCpox32ygdDHKuPhb6JZJkP1tgET1ShpcL7oKob9yfyLYjKdlCWw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// True only when the signature verifies, the payload's status is "active" and its
        /// expiresAt, if any, is not past. A malformed token throws or gives false.
        /// </summary>
        public bool IsValidActiveToken(string token)
        {
            var parts = Split(token);
            byte[] payloadBytes = Encoding.ASCII.GetBytes(parts[0]);
            byte[] signature = FromBase64Url(parts[1]);

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml);
                // The signature covers the encoded payload text exactly as it appears in the token.
                if (!rsa.VerifyData(payloadBytes, CryptoConfig.MapNameToOID("SHA256"), signature))
                    return false;
            }

            JObject payload = GetPayload(token);
            if (!string.Equals((string)payload["status"], "active", StringComparison.OrdinalIgnoreCase))
                return false;

            JToken expiresAt = payload["expiresAt"];
            if (expiresAt != null && expiresAt.Type != JTokenType.Null)
                return ((DateTime)expiresAt).ToUniversalTime() > DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// The decoded payload. It does not check the signature.
        /// </summary>
        public JObject GetPayload(string token)
        {
            return JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(Split(token)[0])));
        }

        private static string[] Split(string token)
        {
            var parts = (token ?? "").Trim().Split('.');
            if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
                throw new FormatException("The licence token is not in the form payload.signature.");
            return parts;
        }

        private static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}
