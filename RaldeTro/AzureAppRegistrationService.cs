using RaldeTro.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using RaldeTro.Data;
using RaldeTro.Helper;
using System.Linq;

namespace RaldeTro
{
    /// <summary>
    /// Keeps per-file registration data and, after a sign-in, a Graph client whose bearer token is
    /// fixed at that sign-in; every call that needs _graphServiceClient must come after LoginAsync.
    /// </summary>
    public class AzureAppRegistrationService : IAzureAppRegistrationService
    {
        /// <summary>
        /// Stays null after the parameterless constructor, so LoginAsync and the registration,
        /// delete and login methods would then fail on _registrationDatas[0] or the loop.
        /// </summary>
        private AzureAppRegistrationData[] _registrationDatas;
        private GraphServiceClient _graphServiceClient;
        private readonly string GRAPH_API_ENDPOINT_SECRET = "https://graph.microsoft.com/v1.0/applications/#/addPassword";
        private readonly string CREATE_SECRET_JSON = "{\"passwordCredential\":{\"displayName\": \"key\"}}";
        private readonly string[] SCOPES = new string[] { "Directory.AccessAsUser.All" };
        private readonly string CLIENTID = "<your-client-id>";
        /// <summary>
        /// Shared by every registration in one RegisterAppinAzuerAsync call; each created app
        /// requests the same permission list.
        /// </summary>
        private List<ResourceAccess> _accesses = new List<ResourceAccess>();
        //==================================================================================================
        /// <summary>
        /// Standard Konstruktor
        /// </summary>
        public AzureAppRegistrationService()
        {
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Konstruktor setzt APPRegistrationsService mit einem Array von Applikationseneinstellungen
        /// </summary>
        /// <param name="registrationDatas">Array von Applikationseneinstellungen</param>
        public AzureAppRegistrationService(AzureAppRegistrationData[] registrationDatas)
        {
            _registrationDatas = registrationDatas;
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Konstruktor setzt APPRegistrationsService mit Basisvalues. <para></para>
        /// Es wird für jeden Pfad ein AzureAppRegistrationData erstellt. AppName wird mit dem ForLoop Index ergänzt.
        /// </summary>
        /// <param name="paths">Array von Pfaden für die Azureapplicationfiles</param>
        /// <param name="appName">Optional. Array von AppNamen. Wird mit Forloop Index ergänzt.</param>
        /// <param name="tenant">Optional. Tenant in dem Registriert werden soll.</param>
        public AzureAppRegistrationService(string[] paths, string appName, string tenant)
        {
            // One entry per path, so an empty paths array makes every later [0] access fail.
            _registrationDatas = new AzureAppRegistrationData[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                // The index is appended to the name, e.g. appName "Tool" with three paths gives
                // "Tool0", "Tool1", "Tool2".
                _registrationDatas[i] = new AzureAppRegistrationData() { AppName = appName + i, AppPath = paths[i], Tenant = tenant };
            }
        }
        //*******************************************************************************************************
        /// <summary>
        /// Adds a ApplicationPermission that should be authorized by azure AD.<p></p>
        /// <para></para>
        /// Example:
        /// var appAccess = new RaldeTro.AzureAppRegistrationService();<para></para>
        ///  appAccess.AddAppAccess("Role", "1ec239c2-d7c9-4623-a91a-a9775856bb36");<para></para>
        ///  appAccess.AddAppAccess("Scope", "14dad69e-099b-42c9-810b-d002981feec1");
        /// </summary>
        /// <param name="type">Type of Access. Possible "Role" or "Scope"</param>
        /// <param name="id">Guid String of Application that should be authorized.</param>
        public void AddAppAccess(string type, string id)
        {
            // new Guid throws FormatException for a string that is not a GUID, and null throws
            // before anything is added.
            _accesses.Add(new ResourceAccess() { Type = type, Id = new Guid(id) });
        }
        //*****************************************************************************************************
        /// <summary>
        /// Login to Azure AD with Interactive UI.<p></p>
        /// <para></para>
        /// Example:<para></para>
        /// IPublicClientApplication clientApp = PublicClientApplicationBuilder.Create(ClientId)<para></para>
        ///                    .WithAuthority(AzureCloudInstance.AzurePublic, tenant, true)<para></para>
        ///                    .WithDefaultRedirectUri()<para></para>
        ///                    .Build();<para></para>
        /// return authResult = await clientApp.AcquireTokenInteractive(scopes)<para></para>
        ///    .WithAccount(accounts.FirstOrDefault())<para></para>
        ///    .WithParentActivityOrWindow(parent)<para></para>
        ///    .WithPrompt(Prompt.SelectAccount)<para></para>
        ///    .ExecuteAsync();
        /// </summary>
        /// <param name="parent">Hanlde von der Anwendung aus die den Login auslöst.</param>
        private async Task<AuthenticationResult> LoginAsync(object parent)
        {
            // The tenant of the first entry is used for the login even when later entries name
            // another tenant.
            var clientApp = PublicClientApplicationBuilder.Create(CLIENTID)
                                       .WithAuthority(AzureCloudInstance.AzurePublic, _registrationDatas[0].Tenant, true)
                                       .WithDefaultRedirectUri()
                                       .Build();
            AuthenticationResult authResult = null;
            var accounts = await clientApp.GetAccountsAsync();

            IAccount firstAccount = accounts.FirstOrDefault();

            try
            {
                // The throw always takes the catch branch, so cached accounts are always removed
                // and the interactive prompt always runs.
                throw new MsalUiRequiredException("402", "Some shit happend");
            }
            catch (MsalUiRequiredException)
            {
                // This can imply that there is no suitable account or interaction with the user is required i.e. invalid_grant
                while (accounts.Any())
                {
                    // Removes the first account left until the list is empty.
                    await clientApp.RemoveAsync(firstAccount);
                    accounts = await clientApp.GetAccountsAsync();
                    firstAccount = accounts.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            try
            {
                // After the cache is cleared accounts is empty, so WithAccount gets null and the
                // user picks an account in the prompt.
                authResult = await clientApp.AcquireTokenInteractive(SCOPES)
                    .WithAccount(accounts.FirstOrDefault())
                    .WithParentActivityOrWindow(parent)
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync();
            }
            catch (MsalException msalEx)
            {
                throw msalEx;
            }
            if (authResult != null)
            {
                // The token is captured in the closure and is not refreshed, so requests sent
                // after it expires fail until LoginAsync runs again.
                _graphServiceClient = new GraphServiceClient(
                    new DelegateAuthenticationProvider(requestMessage =>
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                        return Task.FromResult(0);
                    }));
            }
            return authResult;
        }
        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Registriert eine List von Applications bzw. aktuallisiert sie als Azureapp für den Zugriff auf die Microsoft
        /// Grapch API.
        /// Pro Applicationsfile kann es nur eine AzureApp geben!
        /// </summary>
        /// <param name="parent">Handle von der Anwendung, welche die Regisitierung auslöst.</param>
        /// <returns>Array von AppIds, die Durch die Registrierung vergeben wurden. AppIds können später verwendet werden,
        /// um die Account bzw. die Access im AzureAD wieder zu löschen.</returns>
        public async Task<string[]> RegisterAppinAzuerAsync(object parent)
        {
            List<string> apps = new List<string>();

            AuthenticationResult authResult = await LoginAsync(parent);

            foreach (var appData in _registrationDatas)
            {
                if (string.IsNullOrEmpty(appData.AppPath))
                    throw new Exception("Applicationfilepath is not set!");

                // Checked inside the loop, but because _accesses never changes here, the first
                // entry already decides it.
                if (_accesses.Count == 0)
                    throw new Exception("List of appaccesses is empty. Pleas first add one access wit Addaccess().");

                var azureApplication = new AzureApplication();

                // LoginAsync either throws or returns a result, so this branch is taken whenever
                // the loop is reached.
                if (authResult != null)
                {
                    try
                    {
                        var reqAcc = new List<RequiredResourceAccess>();
                        reqAcc.Add(new RequiredResourceAccess()
                        {
                            ResourceAppId = "00000003-0000-0000-c000-000000000000",
                            ResourceAccess = _accesses
                        });

                        var redirects = new List<string>();
                        redirects.Add("https://login.microsoftonline.com/common/oauth2/nativeclient");

                        // Each call creates a new application in the directory; the file written
                        // below is overwritten, and an earlier registration from that file is not
                        // removed here.
                        var ret = await _graphServiceClient.Applications.Request().AddAsync(new Microsoft.Graph.Application()
                        {
                            DisplayName = appData.AppName,
                            SignInAudience = "AzureADMyOrg",
                            PublicClient = new Microsoft.Graph.PublicClientApplication()
                            {
                                RedirectUris = redirects
                            },
                            RequiredResourceAccess = reqAcc
                        });
                        Console.WriteLine("DisplayName: " + ret.DisplayName);
                        //save azure application data
                        azureApplication.ApplicationIds = new ApplicationIds()
                        {
                            Id = ret.Id,
                            AppId = ret.AppId,
                            DisplayName = ret.DisplayName,
                            Tenant = authResult.TenantId,
                        };
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Fehler beim registrieren der App: " + e.Message);
                    }
                    // The ids are written before the secret is requested, so an app whose secret
                    // fails can still be deleted from its file.
                    DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(azureApplication), appData.AppPath);
                    var secretresult = await PostHttpContentWithTokenAsync(GraphServiceHelper.GenerateEndpoint(GRAPH_API_ENDPOINT_SECRET, new string[1] { azureApplication.ApplicationIds.Id }), CREATE_SECRET_JSON);
                    if (!string.IsNullOrEmpty(secretresult))
                    {
                        azureApplication.ApplicationKey = JsonConvert.DeserializeObject<ApplicationKey>(secretresult);
                    }
                    else
                        throw new Exception("Secret konnte nicht erstellt werden.");
                }

                // The generated secret is written only after its request succeeds; an exception in
                // an earlier entry stops the loop and leaves later entries unregistered.
                DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(azureApplication), appData.AppPath);
                apps.Add(azureApplication.ApplicationIds.AppId);
            } //end foreach                      
            return apps.ToArray();
        }
        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Löscht<p></p>
        /// Soll eine Application mit einer bestehenden AppRegistration im AzureAD gelöscht werden,
        /// muss i.d.R. vor der LoginAsync() mit ConfimeUserWindow() die Identitiy des Users überprüft werden.<p></p>
        /// <para></para>
        /// Muss nur einmal pro AZRApp.json Datei ausgeführt werden.
        /// </summary>
        public async Task<bool[]> DeleteAppinAzuerAsync(Object parent)
        {
            List<bool> result = new List<bool>();

            await LoginAsync(parent);

            foreach (var appData in _registrationDatas)
            {
                if (string.IsNullOrEmpty(appData.AppPath))
                    throw new Exception("Applicationfilepath is not set!");
                // The file must exist and decrypt; a missing file throws here, outside the try,
                // and stops the remaining entries.
                var file = DataEncryptor.DecryptDataFromeFile(appData.AppPath);
                AzureApplication azureApp = JsonConvert.DeserializeObject<AzureApplication>(file);

                // Graph deletes by object Id, not by AppId.
                HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Delete, "https://graph.microsoft.com/v1.0/applications/" + azureApp.ApplicationIds.Id);
                await _graphServiceClient.AuthenticationProvider.AuthenticateRequestAsync(hrm);
                try
                {
                    var response = await _graphServiceClient.HttpProvider.SendAsync(hrm);
                    if (response.IsSuccessStatusCode)
                    {
                        // The local file is removed only after Azure confirms the delete, so a
                        // failed delete can be retried from the same file.
                        File.Delete(appData.AppPath);
                    }
                    result.Add(response.IsSuccessStatusCode);
                }
                catch
                {
                    // Network or send failures are reported as false for this entry instead of
                    // stopping the loop.
                    result.Add(false);
                }
            }
            return result.ToArray();
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Sendet einen HTTPPost request an den Endpoint mit einem bestimmten Content text
        /// </summary>
        /// <param name="endpoint">Microsoft Grap API-Endpunkt</param>
        /// <param name="json">Inhalt des Request Contents</param>
        /// <returns>Returnded HTTPResponse</returns>
        private async Task<string> PostHttpContentWithTokenAsync(string endpoint, string json)
        {
            HttpRequestMessage hrm = new HttpRequestMessage(HttpMethod.Post, endpoint);
            hrm.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            await _graphServiceClient.AuthenticationProvider.AuthenticateRequestAsync(hrm);
            HttpResponseMessage response = await _graphServiceClient.HttpProvider.SendAsync(hrm);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                // Non-success responses become a ServiceException carrying the status name and raw
                // response body.
                Error e = new Error();
                e.Code = response.StatusCode.ToString();
                e.Message = await response.Content.ReadAsStringAsync();
                throw new ServiceException(e);
            }
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Loggt sich in MS Graph API ein. Muss nur einmal pro AZRApp.jso Datei ausgeführt werden.
        /// </summary>
        /// <param name="parent">Handle von der Anwendung aus die den Login auslöst.</param>
        public async Task<string> LogginAsUserAsync(Object parent, AzureApplication azureApplication, string[] scopes)
        {
            // Signs in against the registered app itself, not CLIENTID, so the user gets tokens
            // issued to that app.
            var clientApp = PublicClientApplicationBuilder.Create(azureApplication.ApplicationIds.AppId)
                                       .WithAuthority(AzureCloudInstance.AzurePublic, azureApplication.ApplicationIds.Tenant, true)
                                       .WithDefaultRedirectUri()
                                       .Build();

            // Persists the token cache of this app between runs.
            TokenCacheHelper.EnableSerialization(clientApp.UserTokenCache);

            AuthenticationResult authResult = null;
            var accounts = await clientApp.GetAccountsAsync();
            try
            {
                authResult = await clientApp.AcquireTokenInteractive(scopes)
                 .WithAccount(accounts.FirstOrDefault())
                 .WithParentActivityOrWindow(parent)
                 .WithPrompt(Prompt.SelectAccount)
                 .ExecuteAsync();
            }
            catch (MsalException msalEx)
            {
                throw msalEx;
            }
            // authResult cannot be null here because any failure throws, so only the username is
            // returned.
            return authResult.Account.Username;
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Loggt sich in MS Graph API ein. Muss nur einmal pro AZRApp.jso Datei ausgeführt werden.
        /// </summary>
        /// <param name="parent">Handle von der Anwendung aus die den Login auslöst.</param>
        public async Task<string> LogginAsUserAsync(Object parent)
        {
            // Only the first entry's file is used; it must have been created by
            // RegisterAppinAzuerAsync first.
            if (!System.IO.File.Exists(_registrationDatas[0].AppPath))
            {
                throw new Exception("Applikation noch nicht angelegt!");
            }
            var decoded = DataEncryptor.DecryptDataFromeFile(_registrationDatas[0].AppPath);
            var azureApplication = JsonConvert.DeserializeObject<AzureApplication>(decoded);

            var clientApp = PublicClientApplicationBuilder.Create(azureApplication.ApplicationIds.AppId)
                                       .WithAuthority(AzureCloudInstance.AzurePublic, azureApplication.ApplicationIds.Tenant, true)
                                       .WithDefaultRedirectUri()
                                       .Build();

            TokenCacheHelper.EnableSerialization(clientApp.UserTokenCache);

            AuthenticationResult authResult = null;
            var accounts = await clientApp.GetAccountsAsync();
            //take default scopes
            string[] scopes = new string[] { "offline_access", "User.Read", "Group.ReadWrite.All" };
            try
            {
                authResult = await clientApp.AcquireTokenInteractive(scopes)
                 .WithAccount(accounts.FirstOrDefault())
                 .WithParentActivityOrWindow(parent)
                 .WithPrompt(Prompt.SelectAccount)
                 .ExecuteAsync();
            }
            catch (MsalException msalEx)
            {
                throw msalEx;
            }

            // Writes the same data back unchanged, re-encrypting the file.
            DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(azureApplication), _registrationDatas[0].AppPath);
            return authResult.Account.Username;
        }
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Diese method opent den webbrowser mit der adminconset call url. Mit der Admin Consent bekommt die Registrierte 
        /// Applikation die zugreifsrechte des Admins, der den Consent bewilligt(anklickt) hat.
        /// Hierbei können für den Applicationzugriff nötige Zustimmungsdialoge angezeigt werden.
        /// Zustimmungsdialoge müssen einmalig bestätigt werden.
        /// </summary>
        /// <param name="azureAppPath">Pfad zu der Anwendungsdatei, wo die AppRegistrierungsdaten drin stehen.</param>
        public static void AdminConsent(string azureAppPath)
        {
            var decoded = DataEncryptor.DecryptDataFromeFile(azureAppPath);
            var app = JsonConvert.DeserializeObject<AzureApplication>(decoded);
            // The redirect must match the one registered in RegisterAppinAzuerAsync or the consent
            // flow cannot return.
            var redirect = System.Uri.EscapeUriString("https://login.microsoftonline.com/common/oauth2/nativeclient");
            // Opens the URL in the default browser; state is a constant value that is only passed
            // along.
            Process.Start("https://login.microsoft.com/common/adminconsent" +
              "?client_id=" + app.ApplicationIds.AppId +
              "&state=12345" +
              "&redirect_uri=" + redirect);
        }
        //++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Liefert die AdminConsent Url für die verwendete Azure Application. Diese URL kann
        /// von der verwendenden Applikation im WindowBrwoser etc angezeigt werden, um den Admin consent zu holen.
        /// </summary>
        /// <param name="azureAppPath">Azureapp registrierungsdatadei </param>
        /// <returns>Url für den Admin consent.</returns>
        public static string GetAdminConsentCallUrl(string azureAppPath)
        {
            var decoded = DataEncryptor.DecryptDataFromeFile(azureAppPath);
            var app = JsonConvert.DeserializeObject<AzureApplication>(decoded);
            var redirect = System.Uri.EscapeUriString("https://login.microsoftonline.com/common/oauth2/nativeclient");
            // Same URL as AdminConsent, returned for display instead of opened.
            return "https://login.microsoft.com/common/adminconsent" +
              "?client_id=" + app.ApplicationIds.AppId +
              "&state=12345" +
              "&redirect_uri=" + redirect;
        }
    }
}
