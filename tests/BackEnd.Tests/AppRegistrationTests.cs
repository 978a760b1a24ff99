using System;
using System.IO;
using System.Threading.Tasks;
using RaldeTro;
using Xunit;

namespace BackEnd.Tests
{
    public class AppRegistrationTests
    {
        [Fact]
        public void AdminConsentUrlNamesTheAppFromItsFile()
        {
            var url = AzureAppRegistrationService.GetAdminConsentCallUrl(Tenant.WriteAppFile());

            Assert.Equal("https://login.microsoft.com/common/adminconsent?client_id=" + Tenant.AppId
                + "&state=12345&redirect_uri=https://login.microsoftonline.com/common/oauth2/nativeclient", url);
        }

        [Fact]
        public async Task ChecksBeforeTheSignInRefuse()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var service = new AzureAppRegistrationService(new[] { missing }, "Relay", Tenant.TenantId);

            var ex = await Assert.ThrowsAsync<Exception>(() => service.LogginAsUserAsync(null));

            Assert.Equal("Applikation noch nicht angelegt!", ex.Message);
            Assert.Throws<FormatException>(() => service.AddAppAccess("Role", "no-guid"));
        }
    }
}
