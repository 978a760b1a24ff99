using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;

using System.Windows;
using RaldeTro.Data;

namespace RaldeTro.Interfaces
{
    /// <summary>
    /// Fluent request builder: choose a client, set Url, pick a verb, then call SendAsync to run
    /// the request.
    /// </summary>
    public interface IGraphService
    {
        /// <summary>
        /// One of the Init methods must be called before either client can be initialised.
        /// </summary>
        void InitAzureAppFromFile(string applicationFilePath);

        void InitAzureApp(AzureApplication azureApplication);

        /// <summary>
        /// initialisieren des client mit der datei Details 
        /// </summary>
        void InitApplicationClient();

        /// <summary>
        /// initialisieren des client mit der datei Details 
        /// </summary>
        void InitUserClient();

        /// <summary>
        /// Einstellungen der scopes
        /// </summary>
        void SetUserScopes(string[] userScopes);


        /// <summary>
        /// InitSerivces braucht fenster
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        Task AcquireTokenForUserInteractiveAsync(Window window);


        /// <summary>
        /// Methode zum speichern von Content, z.B. email, eventh. auch file
        /// </summary>
        /// <param name="content"></param>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        IGraphService Post(string content, string mediaType = "application/json");

        /// <summary>
        /// Methode zum update vom Content. Zusätzlich optional etag überprüfen, dies wird bei multiuser systemen empfohlen
        /// </summary>
        /// <param name="content"></param>
        /// <param name="mediaType"></param>
        /// <param name="withETag"></param>
        /// <returns></returns>
        IGraphService Patch(string content, string mediaType = "application/json", bool withETag = false);


        /// <summary>
        /// lösche element anhand der rul
        /// </summary>
        /// <param name="withETag"></param>
        /// <returns></returns>
        IGraphService Delete(bool withETag = false);


        /// <summary>
        /// rufe element anhand der URL ab
        /// </summary>
        /// <returns></returns>
        IGraphService Get();


        /// <summary>
        /// url des endpoints/element
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        IGraphService Url(string url);

        /// <summary>
        /// verwendet userclient
        /// </summary>
        /// <returns></returns>
        IGraphService UserClient();

        /// <summary>
        /// verwendet appclient
        /// </summary>
        /// <returns></returns>
        IGraphService ApplicationClient();
        
        /// <summary>
        /// Creates a draft in the given user's mailbox and returns its message id, which the
        /// attachment and send calls then take.
        /// </summary>
        Task<string> CreateMailAnyUserAsync(Message message, string userPrincipalName);
        Task CreateEmailAndSendAnyUserAsync(string subject, string bodyContent, string bodyTypeStr, string from, string to, string alias = "");
        Task CreateEmailAndSendAnyUserAsync(Message message);
        Task SendEmailAnyUserWithAliasAsync(Message message, string alias);
        Task SendEmailAnyUserWithAliasAsync(string subject, string bodyContent, string bodyTypeStr, string from, string to, string alias = "");
        Task AddFileAttatchmentToMessageAnyUserAsync(FileAttachment fileAttachment, string messageId, string userPrincipalName);
        Task SendEmailAnyUserAsync(string messageId, string userPrincipalName);
        Task<User> GetUserByeEmail(string email);


        /// <summary>
        /// rec is the recursion depth, used when the request is retried.
        /// </summary>
        Task<string> SendAsync(int rec = 0);











    }




}
