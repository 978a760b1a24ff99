/*
 * Supplies the shared setup for the GraphService tests. It holds constants for the Graph base URL,
 * the app ids and the test mailboxes, builds an app description from them, and offers helpers that
 * prepare a service and read JSON from Graph. GetAsync needs a service already prepared by
 * AppClient.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaldeTro;
using RaldeTro.Data;
using RaldeTro.Helper;

namespace BackEnd.Tests
{
    /// <summary>
    /// The app and the users of stubs/GraphStandIn/tenant.json, and the steps a caller takes to
    /// reach them.
    /// </summary>
    internal static class Tenant
    {
        public const string Graph = "https://graph.microsoft.com/v1.0/";
        public const string AppId = "0e7b1c9a-4d2f-4a8e-b6c3-9f5d1e2a7b84";
        public const string TenantId = "5d2f6c1e-8a43-4b7e-9f10-2c6a7e3b9d41";
        public const string Anna = "anna.berg@northwind.example";
        public const string AnnaAlias = "service@northwind.example";
        public const string Jonas = "jonas.keller@northwind.example";
        public const string Mia = "mia.wolf@northwind.example";

        public static AzureApplication App() => new AzureApplication
        {
            ApplicationIds = new ApplicationIds { AppId = AppId, Tenant = TenantId },
            ApplicationKey = new ApplicationKey { secretText = "relay-secret-4711" }
        };

        /// <summary>
        /// Writes the encrypted app file as RegisterAppinAzuerAsync does.
        /// </summary>
        public static string WriteAppFile()
        {
            // A random name in the temp directory keeps runs from overwriting one another's app
            // file; InitAzureAppFromFile reads it back.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            DataEncryptor.EncryptDataString(JsonConvert.SerializeObject(App()), path);
            return path;
        }

        /// <summary>
        /// Generic so a derived test service comes back as its own type. The three calls run in the
        /// same order the other test setups use.
        /// </summary>
        public static T AppClient<T>(T service) where T : GraphService
        {
            service.InitAzureApp(App());
            service.InitApplicationClient();
            service.ApplicationClient();
            return service;
        }

        public static async Task<JObject> GetAsync(GraphService service, string path)
        {
            // Paths are relative to the v1.0 base. An answer that is a status name rather than
            // JSON makes JObject.Parse throw.
            return JObject.Parse(await service.ApplicationClient().Url(Graph + path).Get().SendAsync());
        }
    }
}
