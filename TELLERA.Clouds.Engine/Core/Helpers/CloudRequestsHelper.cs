using System;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;

namespace TELLERA.Clouds.Engine.Core.Helpers
{
    /// <summary>
    /// Cloud requests helper
    /// </summary>
    public static class CloudRequestsHelper
    {
        /// <summary>
        /// Combine two urls
        /// </summary>
        /// <param name="url1">First url</param>
        /// <param name="url2">Second part</param>
        /// <returns>Combined url</returns>
        public static String JoinUrl(string url1, string url2)
        {
            // Exactly one slash ends up between the parts. For example, "a/" and "/b" give "a/b",
            // and "a" and "b" also give "a/b".
            return url1.TrimEnd('/') + "/" + url2.TrimStart('/');
        }

        /// <summary>
        /// Convert NameValueCollection to json string
        /// </summary>
        /// <param name="paramColl">NameValueCollection</param>
        /// <returns>Json string</returns>
        public static string CollectionToJsonString(NameValueCollection paramColl)
        {
            // A value wrapped in [ ] is written as it is, so it is taken as a JSON array. Every
            // other value is written as an escaped JSON string, or null; keys are escaped too.
            return "{" + string.Join(",", paramColl.AllKeys.Select((item)
                => JsonConvert.ToString(item) + ":" + ((paramColl[item]?.StartsWith("[") == true && paramColl[item].EndsWith("]")) ? paramColl[item] : JsonConvert.SerializeObject(paramColl[item])))) + "}";
        }

    }
}
