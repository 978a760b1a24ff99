/*
 * Persists an MSAL user token cache to a single file. The before-access hook loads and decrypts
 * the file, and the after-access hook encrypts and writes it back only when the cache changed. The
 * data is protected with DPAPI under the machine scope, and one lock serialises both hooks.
 */
using Microsoft.Identity.Client;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace RaldeTro
{
    public static class TokenCacheHelper
    {
        private static readonly string CacheFileName = "\\.msalcache.bin3";
        private static readonly object FileLock = new object();

        /// <summary>
        /// Static and shared by every cache that EnableSerialization hooks up. It must be set
        /// before the first cache access.
        /// </summary>
        public static string CacheDirPath { get; set; }

        private static string ChacheFilePath
        {
            // Appends the file name, which brings its own backslash, so CacheDirPath must have no
            // trailing separator; for example, dir yields dir\.msalcache.bin3.
            get { return CacheDirPath + CacheFileName; }
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // When the file is missing, null is deserialized, so the cache starts empty.
                args.TokenCache.DeserializeMsalV3(File.Exists(ChacheFilePath)
                             ? ProtectedData.Unprotect(File.ReadAllBytes(ChacheFilePath),
                                                       null,
                                                       DataProtectionScope.LocalMachine)
                             : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(ChacheFilePath,
                        ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                        null,
                        DataProtectionScope.LocalMachine));

                }

            }
        }

        private static string ByteArrayToString(byte[] arr)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetString(arr);
        }

        /// <summary>
        /// requieres an tokenCache
        /// </summary>
        /// <param name="tokenCache"></param>
        public static void EnableSerialization(ITokenCache tokenCache)
        {
            // Both hooks must be registered before the client first touches the cache, or earlier
            // tokens are not loaded.
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
