/*
 * Builds Graph endpoint strings by filling '#' placeholders, in order, with entries from an id
 * array.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;

using Microsoft.Graph;

namespace RaldeTro.Helper
{
    public static class GraphServiceHelper
    {
        public static string GenerateEndpoint(string endpointStr, string[] ids)
        {
            
            if (!endpointStr.Contains("#")) { return endpointStr; } // kein bearbeitung erforderlich
            var tmpStr = endpointStr.Split('#');
            var endpoint = "";
            // Splitting "users/#/mail/#" gives "users/", "/mail/", ""; with ids {"a","b"} this
            // yields "users/a/mail/b". ids needs at least one entry per '#', or indexing throws.
            for (int i = 0; i < tmpStr.Length - 1; i++)
            {
                endpoint += tmpStr[i] + ids[i];
            }
            if (tmpStr.Length > 1) {endpoint += tmpStr[tmpStr.Length - 1]; }
            return endpoint;
        }

    }
}
