/*
 * Groups the settings of one Azure application into plain holders for its identifiers, a key text
 * and the location of an MSAL token cache file; AzureApplication bundles the three.
 */
using System;

namespace RaldeTro.Data
{
    public class ApplicationPaths
    {
        // where to store the IMsalTokenCacheProvider; operating system must allow this
        public string MsalCacheDir { get; set; }

        /// <summary>
        /// Joins the directory and file name with a backslash, so directory C:\cache and the
        /// default name give C:\cache\.msalcache.bin3; a trailing backslash on the directory is
        /// kept, giving a doubled separator.
        /// </summary>
        public string MsalChacePath { get => MsalCacheDir + @"\" + MsalCacheFileName; }

        public string MsalCacheFileName { get; set; } = ".msalcache.bin3";
    }

    public class ApplicationIds
    {
        // application relavent data
        public string Id { get; set; }
        public string AppId { get; set; } // ApplicationId
        public string DisplayName { get; set; }//AppName
        public string Tenant { get; set; }

    }
    public class ApplicationKey
    {
        public string secretText { get; set; }

    }


    public class AzureApplication
    {
        public ApplicationIds ApplicationIds { get; set; }
        public ApplicationKey ApplicationKey { get; set; }
        public ApplicationPaths ApplicationPaths { get; set; }
    }



}
