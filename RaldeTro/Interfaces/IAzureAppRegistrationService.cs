using System.Threading.Tasks;
using RaldeTro.Data;

namespace RaldeTro.Interfaces
{
    /// <summary>
    /// Registers apps in Azure AD, deletes them and signs a user in to a registered app.
    /// </summary>
    public interface IAzureAppRegistrationService
    {
        void AddAppAccess(string type, string id);

        Task<string[]> RegisterAppinAzuerAsync(object parent);

        Task<bool[]> DeleteAppinAzuerAsync(object parent);

        Task<string> LogginAsUserAsync(object parent, AzureApplication azureApplication, string[] scopes);

        Task<string> LogginAsUserAsync(object parent);
    }
}
