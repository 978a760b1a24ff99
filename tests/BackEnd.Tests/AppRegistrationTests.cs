/*
 * Checks two paths of AzureAppRegistrationService. The first is that the admin-consent URL names
 * the app id read back from an encrypted app file. The second is that signing in, and granting
 * access with a malformed id, both refuse with an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RaldeTro;
using RaldeTro.Helper;
using Xunit;

namespace BackEnd.Tests
{
    public class AppRegistrationTests
    {
        [Fact]
        public void AdminConsentUrlNamesTheAppFromItsFile()
        {
            // A shorter record written over a longer one replaces it whole.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var earlier = Tenant.App();
            earlier.ApplicationIds.DisplayName = "Relay of an earlier registration";
            DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(earlier), path);
            // The first record differs only in its display name, so the URL must carry the app id
            // of the second write alone.
            DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(Tenant.App()), path);

            var url = AzureAppRegistrationService.GetAdminConsentCallUrl(path);

            Assert.Equal("https://login.microsoft.com/common/adminconsent?client_id=" + Tenant.AppId
                + "&state=12345&redirect_uri=https://login.microsoftonline.com/common/oauth2/nativeclient", url);
        }

        [Fact]
        public async Task ChecksBeforeTheSignInRefuse()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var service = new AzureAppRegistrationService(new[] { missing }, "Relay", Tenant.TenantId);

            // With no app file at the path, sign-in throws a plain Exception; ThrowsAsync demands
            // that exact type, not a subclass.
            var ex = await Assert.ThrowsAsync<Exception>(() => service.LogginAsUserAsync(null));

            Assert.Equal("Applikation noch nicht angelegt!", ex.Message);
            Assert.Throws<FormatException>(() => service.AddAppAccess("Role", "no-guid"));
        }
    }
}
