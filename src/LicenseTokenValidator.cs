using Newtonsoft.Json.Linq;

namespace SeekFast.Licensing
{
    // SKELETON: to be written (issue 7).
    public class LicenseTokenValidator
    {
        public bool IsValidActiveToken(string token) { throw new System.NotImplementedException(); }
        public JObject GetPayload(string token) { throw new System.NotImplementedException(); }
    }
}
