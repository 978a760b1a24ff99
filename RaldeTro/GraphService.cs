/*
 * Wraps Microsoft Graph access behind two clients. One signs in as the application with a client
 * secret; the other acts for a user whose tokens are cached on disk. The configuration must be
 * loaded first, then the wanted client is built, and SetUserScopes must precede any user token
 * request. Raw requests are composed fluently: the client, the method with its content, and the
 * URL go into shared fields, then SendAsync sends them and retries throttled calls. Mail helpers
 * create a draft, attach files and send it, and delete the draft when attaching fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using RaldeTro.Data;
using RaldeTro.Helper;
using RaldeTro.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace RaldeTro
{
    public class GraphService : IGraphService
    {

        /// <summary>
        /// Starts as a placeholder exception rather than null. Only the catch block in SendAsync
        /// replaces it, and nothing clears it after a later success, so it always shows the most
        /// recent caught failure.
        /// </summary>
        public Exception LastException { get; private set; } = new Exception("Kein Fehler im Graph Service.");
        #region private
        /// <summary>
        /// Read by InitApplicationClient and InitUserClient, so one of the Init…App methods must
        /// run before either of them.
        /// </summary>
        private AzureApplication _azureApplication;
        private IPublicClientApplication _clientAppUser;
        private IConfidentialClientApplication _confidentialClientApplication;
        /// <summary>
        /// Read at request time by the user client's token delegate and by interactive sign-in. It
        /// stays null until SetUserScopes runs.
        /// </summary>
        private string[] _userScopes;
        /// <summary>
        /// The request fields below persist between calls and are never reset by SendAsync. A later
        /// request reuses any value that its own builder calls did not overwrite, such as an ETag
        /// flag set by an earlier Delete or Patch.
        /// </summary>
        private HttpMethod _httpMethod;
        private bool _withETag;
        /// <summary>
        /// Protected so that subclasses can inspect the target before sending.
        /// </summary>
        protected string _url;
        /// <summary>
        /// Chosen by UserClient or ApplicationClient. It is null until one of them runs, and every
        /// mail, calendar and SendAsync call goes through it.
        /// </summary>
        private GraphServiceClient _graphServiceClient;
        private HttpContent _httpContent;



        #endregion

        #region properties
        /// <summary>
        /// Built by InitApplicationClient and InitUserClient. Each stays null until its Init method
        /// has run.
        /// </summary>
        protected GraphServiceClient GraphServiceClient_Application { get; set; }
        protected GraphServiceClient GraphServiceClient_User { get; set; }
        #endregion


        #region publicApi

        /// <summary>
        /// Loads the configuration at once. The parameterless constructor leaves that to
        /// InitAzureApp or InitAzureAppFromFile.
        /// </summary>
        public GraphService(string applicationFilePath)
        {
            InitAzureAppFromFile(applicationFilePath);
        }

        public GraphService()
        {


        }

        /// <summary>
        /// method to init be azure application from json
        /// </summary>
        /// <param name="applicationFilePath"></param>
        public void InitAzureAppFromFile(string applicationFilePath)
        {
            // The file is decrypted before parsing; 5000 is the most bytes that are read.
            var raw = DataEncryptor.DecryptDataFromeFile(applicationFilePath, 5000);
            // Replaces any earlier configuration. Clients that were already built keep their old
            // settings until their Init method runs again.
            _azureApplication = JsonConvert.DeserializeObject<AzureApplication>(raw);

        }

        /// <param name="azureApplication"></param>
        public void InitAzureApp(AzureApplication azureApplication)
        {
            _azureApplication = azureApplication;
        }


        /// <summary>
        /// init an Application Client with the configured AzureApp
        /// </summary>
        public void InitApplicationClient()
        {
            // The final true argument asks MSAL to validate the tenant authority on the public
            // Azure cloud.
            _confidentialClientApplication = ConfidentialClientApplicationBuilder
            .Create(_azureApplication.ApplicationIds.AppId)
            .WithAuthority(AzureCloudInstance.AzurePublic, _azureApplication.ApplicationIds.Tenant, true)
            .WithClientSecret(_azureApplication.ApplicationKey.secretText)
            .Build();

            // The ".default" scope requests whatever application permissions the registration has
            // been granted, which is how client-credential tokens are scoped.
            var authProvaider = new ClientCredentialProvider(_confidentialClientApplication, @"https://graph.microsoft.com/.default");


            GraphServiceClient_Application = new GraphServiceClient(authProvaider);
        }

        /// <summary>
        /// initialisiert einen Client the den Benutzerdaten im verzeichnis des Benutzers cached
        /// </summary>
        public void InitUserClient()
        {

            // The public client uses the default redirect URI, so interactive sign-in can open a
            // system browser.
            _clientAppUser = PublicClientApplicationBuilder.Create(_azureApplication.ApplicationIds.AppId)
                .WithAuthority(AzureCloudInstance.AzurePublic, _azureApplication.ApplicationIds.Tenant, true).WithDefaultRedirectUri().Build();

            // Must be set before EnableSerialization. It is a static value, so another instance
            // calling InitUserClient moves the cache file for every instance.
            TokenCacheHelper.CacheDirPath = _azureApplication.ApplicationPaths.MsalCacheDir;

            TokenCacheHelper.EnableSerialization(_clientAppUser.UserTokenCache);

            // The delegate runs before each request and uses the first cached account. If no one
            // has signed in yet, the silent acquisition fails, so
            // AcquireTokenForUserInteractiveAsync must succeed first.
            GraphServiceClient_User = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) =>
            {
                var accounts = await _clientAppUser.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();

                var authenticationResult = await _clientAppUser.AcquireTokenSilent(_userScopes, firstAccount).ExecuteAsync();
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResult.AccessToken);
            }));
        }

        /// <summary>
        /// methode um die Userscopes zu bestimme
        /// </summary>
        /// <param name="userScopes"></param>
        public void SetUserScopes(string[] userScopes)
        {
            _userScopes = userScopes;
        }

        /// <summary>
        /// Versucht interaktiv und asynchron ein Token für einen Nutzer zu erhalten
        /// </summary>
        public async Task AcquireTokenForUserInteractiveAsync(System.Windows.Window window)
        {

            var accounts = await _clientAppUser.GetAccountsAsync();
            try
            {
                // SelectAccount always shows the account picker, with the first cached account, if
                // any, as a hint. The token is not returned; it lands in the user token cache,
                // which the silent path in InitUserClient then reads.
                await _clientAppUser.AcquireTokenInteractive(_userScopes)
                    .WithAccount(accounts.FirstOrDefault())
                    .WithParentActivityOrWindow(new WindowInteropHelper(window).Handle) // optional, used to center the browser on the window
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync();

            }
            catch (MsalException ex)
            {
                // MSAL errors reach the caller unchanged. Errors of any other type are not caught
                // here either.
                throw ex;
            }

        }

        /// <summary>
        /// Methode um die zu verwendende HTTP-Methode zu bestimmen
        /// </summary>
        /// <remarks>POST</remarks>
        /// <param name="content">Inhalt des Contents</param>
        /// <param name="mediaType">Inhaltsart</param>
        /// <returns></returns>
        public IGraphService Post(string content, string mediaType = "application/json")
        {
            _httpMethod = HttpMethod.Post;
            // Stored once as UTF-8 text. SendAsync copies its bytes into a fresh body on every
            // attempt.
            _httpContent = new StringContent(content, Encoding.UTF8, mediaType);
            return this;
        }
        /// <summary>
        /// Methode um die zu verwendende HTTP-Methode zu bestimmen
        /// </summary>
        /// <remarks>DELETE</remarks>
        /// <param name="withETag">Bestimmt, ob das Objekt anhand seines Etages oder soft gelöscht werden soll. Soft-Delete ist umkehrbar.</param>
        /// <returns></returns>
        public IGraphService Delete(bool withETag = false)
        {
            _httpMethod = HttpMethod.Delete;
            _withETag = withETag;
            return this;
        }
        /// <summary>
        /// Methode um die zu verwendende HTTP-Methode zu bestimmen
        /// </summary>
        /// <remarks>Patch</remarks>
        /// <param name="content">Inhalt des Hauptbereiches</param>
        /// <param name="mediaType">Inhalts-Art</param>
        /// <param name="withETag">Bestimmt, ob die Aufgabe anhand des ETags oder unspezifisch gepatcht werden soll</param>
        /// <returns></returns>
        public IGraphService Patch(string content, string mediaType = "application/json", bool withETag = false)
        {
            // Built by name. HttpMethod compares method names by value, so SendAsync recognises it
            // by creating its own "PATCH" instance.
            _httpMethod = new HttpMethod("PATCH");
            _httpContent = new StringContent(content, Encoding.UTF8, mediaType);
            _withETag = withETag;
            return this;
        }

        public IGraphService Put(byte[] content, int offset, int count)
        {
            _httpMethod = new HttpMethod("PUT");

            // Only count bytes from offset onward are sent. This PUT compares equal to
            // HttpMethod.Put, so SendAsync attaches the body.
            _httpContent = new ByteArrayContent(content, offset, count);

            return this;
        }


        /// <summary>
        /// Methode um die zu verwendende HTTP-Methode zu bestimmen
        /// </summary>
        /// <remarks>Get</remarks>
        /// <returns></returns>
        public IGraphService Get()
        {
            // Any content left over from an earlier Post or Patch remains stored, but SendAsync
            // does not attach it to a GET.
            _httpMethod = HttpMethod.Get;
            return this;
        }
        /// <summary>
        /// Methode um die zu verwendende Url zu bestimmen.
        /// </summary>
        /// <param name="url">Anfragenziel</param>
        /// <returns></returns>
        public IGraphService Url(string url)
        {
            // Used verbatim, both for the main request and for the ETag pre-fetch in SendAsync.
            _url = url;
            return this;
        }
        /// <summary>
        /// Methode um auszuwählen, ob die Anfrage per Nutzerkonto gestellt werden soll.
        /// </summary>
        /// <returns></returns>
        public IGraphService UserClient()
        {
            // Copies the current reference. If InitUserClient has not run yet, this stores null
            // and later calls fail.
            _graphServiceClient = GraphServiceClient_User;
            return this;

        }
        /// <summary>
        /// Methode um auszuwählen, ob die Anfrage per Anwendung gestellt werden soll.
        /// </summary>
        /// <remarks>Alternativ zu UserClient, die Anwendung log sich per Anmeldeinformationen per Api-Key an</remarks>
        /// <returns></returns>
        public IGraphService ApplicationClient()
        {
            _graphServiceClient = GraphServiceClient_Application;
            return this;
        }
        /// <summary>
        /// Methode um die Termine eines Nutzers abzurufen
        /// </summary>
        /// <param name="userId">Id des Nutzers</param>
        /// <returns></returns>
        public async Task<ICollectionPage<Event>> GetCalenderEvents(string userId)
        {

            // Returns only the first page of events; further pages must be fetched through the
            // page's next-page request.
            return await _graphServiceClient.Users[userId].Events.Request().GetAsync();

        }


        public async Task<User> GetUserByeEmail(string email)
        {
            IGraphServiceUsersCollectionPage users;

            try
            {
                // Matches the address among the user's proxy addresses with an "smtp:" prefix.
                // Single quotes are doubled for OData, so o'neil becomes o''neil inside the quoted
                // literal.
                string querystr = "proxyAddresses/any(x:x eq '" + "smtp:" + email?.Replace("'", "''") + "')";
                users = await _graphServiceClient.Users
                            .Request()
                            .Filter(querystr)
                            .GetAsync();
            }
            catch (Exception ex)
            {

                // Any failure of the Graph query surfaces as this wrapper, with the original as
                // its inner exception.
                throw new Exception("Error while try to get user", ex);
            }

            // If several users share the address, the first returned one wins.
            if (users.Count > 0)
            {
                return users[0];
            }

            else
            {
                throw new Exception("No user found with the email: " + email);
            }
        }

        /// <summary>
        /// Legt eine neue Email an
        /// </summary>
        /// <param name="message"></param>
        /// <param name="userPrincipalName"></param>
        /// <returns></returns>
        public async Task<string> CreateMailAnyUserAsync(Message message, string userPrincipalName)
        {
            // Creates the message as a draft in the mailbox and returns the draft's id, which
            // DeleteMailAnyUserAsync and SendEmailAnyUserAsync take.
            var resp = await _graphServiceClient.Users[userPrincipalName].Messages.Request().AddAsync(message);
            return resp.Id;
        }

        /// <summary>
        /// löscht eine Email
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="userPrincipalName"></param>
        /// <returns></returns>
        public async Task DeleteMailAnyUserAsync(string messageId, string userPrincipalName)
        {
            await _graphServiceClient.Users[userPrincipalName].Messages[messageId].Request().DeleteAsync();
        }
        /// <summary>
        /// sendet eine Email ab
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="userPrincipalName"></param>
        /// <returns></returns>
        public async Task SendEmailAnyUserAsync(string messageId, string userPrincipalName)
        {
            // Sends an already created draft by its id.
            await _graphServiceClient.Users[userPrincipalName].Messages[messageId].Send().Request().PostAsync();
        }

        /// <summary>
        /// Builds a one-recipient message and sends it through the Message overload, which finds
        /// the mailbox from the From address. Only the exact string "html" selects an HTML body;
        /// anything else, including "HTML", becomes plain text. The alias becomes the sender's
        /// display name only.
        /// </summary>
        public async Task CreateEmailAndSendAnyUserAsync(string subject, string bodyContent, string bodyTypeStr, string from, string to, string alias = "")
        {

            List<Recipient> recipients = new List<Recipient>();
            recipients.Add(new Recipient { EmailAddress = new EmailAddress { Address = to } });
            BodyType bodyType = bodyTypeStr == "html" ? BodyType.Html : BodyType.Text;

            await CreateEmailAndSendAnyUserAsync(new Message
            {
                From = new Recipient { EmailAddress = new EmailAddress { Name = alias, Address = from } },
                ToRecipients = recipients,
                Subject = subject,
                Body =
                new ItemBody
                {
                    Content = bodyContent,
                    ContentType = bodyType
                },


            });

        }

        /// <summary>
        /// The mailbox is found from userEmail, while the message's From may name a different
        /// address. Attachments are uploaded one by one without retry, and any failure deletes the
        /// draft. A non-file attachment fails the cast and is handled the same way.
        /// </summary>
        public async Task SendEmailAnyUserWithAliasAsync(Message message, string userEmail)
        {

            // determine user Id
            var user = await GetUserByeEmail(userEmail);

            var attatchments = message.Attachments;
            // Mutates the caller's message: its Attachments become null and its Id becomes the
            // draft id. This keeps the draft creation from carrying the files, which are added
            // afterwards.
            message.Attachments = null;
            message.Id = await CreateMailAnyUserAsync(message, user.UserPrincipalName);


            try
            {
                if (attatchments != null)
                {
                    foreach (var item in attatchments)
                    {
                        await AddFileAttatchmentToMessageAnyUserAsync((FileAttachment)item, message.Id, user.UserPrincipalName);
                    }
                }
            }
            catch (Exception ex)
            {
                await DeleteMailAnyUserAsync(message.Id, user.UserPrincipalName);
                throw ex;
            }


            // Sending happens only after every attachment has been added.
            await SendEmailAnyUserAsync(message.Id, user.UserPrincipalName);



        }

        /// <summary>
        /// sendet eine email
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="bodyContent"></param>
        /// <param name="bodyTypeStr"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        public async Task SendEmailAnyUserWithAliasAsync(string subject, string bodyContent, string bodyTypeStr, string from, string to, string alias = "")
        {

            List<Recipient> recipients = new List<Recipient>();
            recipients.Add(new Recipient { EmailAddress = new EmailAddress { Address = to } });
            BodyType bodyType = bodyTypeStr == "html" ? BodyType.Html : BodyType.Text;
            // A non-empty alias replaces the sender address. The draft is still created in from's
            // mailbox, so with alias A and from F the draft lives in F's mailbox and shows A as
            // sender.
            var SenderMailAdress = string.IsNullOrEmpty(alias) ? from : alias;

            await SendEmailAnyUserWithAliasAsync(new Message
            {
                From = new Recipient { EmailAddress = new EmailAddress {  Address = SenderMailAdress } },
                ToRecipients = recipients,
                Subject = subject,
                Body =
                new ItemBody
                {
                    Content = bodyContent,
                    ContentType = bodyType
                },


            }, from);

        }

        /// <summary>
        /// Uses the From address both to find the mailbox and as sender. Unlike the other path,
        /// attachments go through AddAttachments, which retries throttling.
        /// </summary>
        public async Task CreateEmailAndSendAnyUserAsync(Message message)
        {

            // determine user Id
            var user = await GetUserByeEmail(message.From.EmailAddress.Address);

            var attatchments = message.Attachments;
            message.Attachments = null;
            var messageId = message.Id = await CreateMailAnyUserAsync(message, user.UserPrincipalName);

            await AddAttachments(messageId, user.UserPrincipalName, attatchments);


            await SendEmailAnyUserAsync(message.Id, user.UserPrincipalName);



        }
        /// <summary>
        /// Repeats passes over the remaining attachments until the collection is empty, uploading
        /// each with a 1-second pause. Throttling or conflict errors wait 2 seconds and restart
        /// with the items not yet added. The counter spans all passes, so the tenth such error
        /// deletes the draft and rethrows, as does any other error at once. Successfully added
        /// items are removed from the caller's collection.
        /// </summary>
        private async Task AddAttachments(string messageId, string userPrincipalName, IMessageAttachmentsCollectionPage attatchments)
        {


            if (attatchments == null)
            {

                return;
            }
            int exceptionCount = 0;

            List<Attachment> addedAttatchments = new List<Attachment>();

            while (attatchments.Count > 0)
            {
                try
                {

                    foreach (var item in attatchments)
                    {
                        // Blocks the calling thread for one second before each upload.
                        Thread.Sleep(1000);
                        await AddFileAttatchmentToMessageAnyUserAsync((FileAttachment)item, messageId, userPrincipalName);
                        addedAttatchments.Add(item);
                    }



                }
                catch (Exception ex )
                { 
                    if (!ex.Message.Contains("ApplicationThrottled") && !ex.Message.Contains("ErrorIrresolvableConflict"))
                    {
                        await DeleteMailAnyUserAsync(messageId, userPrincipalName);

                        throw ex;

                    }

                    exceptionCount++;
                    // The counter starts at 0. After nine retryable errors it is 9 and the loop
                    // continues; the tenth makes it 10 and aborts.
                    if (exceptionCount > 9)
                    {

                        await DeleteMailAnyUserAsync(messageId, userPrincipalName);

                        throw ex;

                    }


                    Thread.Sleep(2000);
                }

                // Removal happens after the foreach, outside the enumeration of the same
                // collection. Each next pass then starts with only the pending items.
                foreach (var item in addedAttatchments)
                {
                    attatchments.Remove(item);
                }

                addedAttatchments.Clear();

            }

        }

        /// <summary>
        /// fügt an eine Email einen Anhang hinzu
        /// </summary>
        /// <param name="fileAttachment"></param>
        /// <param name="messageId"></param>
        /// <param name="userPrincipalName"></param>
        /// <returns></returns>
        public async Task AddFileAttatchmentToMessageAnyUserAsync(FileAttachment fileAttachment, string messageId, string userPrincipalName)
        {

            // Size must be set; Value throws on null.
            var size = fileAttachment.Size.Value;


            // Files under 3,000,000 bytes go in one request with their content. A size of exactly
            // 3,000,000 or more uses an upload session.
            int segmentSize = 3000000;
            int offset = 0;
            int nextOffset = 0;

            if (size < segmentSize)
            {
                await _graphServiceClient.Users[userPrincipalName].Messages[messageId].Attachments.Request().AddAsync(fileAttachment);
            }
            else
            {
                var attatchmentUploadSessionBuilder = _graphServiceClient.Users[userPrincipalName].Messages[messageId].Attachments;

                // Carries only metadata; the bytes follow in ranged PUTs to the session URL.
                var attatchmentItem = new AttachmentItem
                {
                    AttachmentType = AttachmentType.File,
                    Name = fileAttachment.Name,
                    Size = fileAttachment.Size
                };

                var uploadSession = await attatchmentUploadSessionBuilder.CreateUploadSession(attatchmentItem).Request().PostAsync();

                do
                {
                    // Example for 7,000,000 bytes: the first pass sends 0-2999999 and the second
                    // 3000000-5999999. On the third, nextOffset would be 9,000,000, so it is
                    // clamped to 7,000,000 with a 1,000,000-byte segment, and the loop stops when
                    // nextOffset equals size.
                    nextOffset += segmentSize;

                    if (size < nextOffset)
                    {
                        nextOffset = size;
                        segmentSize = size - offset;

                    }

                    HttpClient client = new HttpClient();
                    // The PUT goes straight to the session's upload URL, and no authentication
                    // provider is applied to it here.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, uploadSession.UploadUrl);

                    byte[] attatchmentOffsetSegmentData = new byte[segmentSize];
                    Buffer.BlockCopy(fileAttachment.ContentBytes, offset, attatchmentOffsetSegmentData, 0, segmentSize);

                    request.Content = new ByteArrayContent(attatchmentOffsetSegmentData, 0, segmentSize);

                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // The end of the range is inclusive, hence nextOffset - 1.
                    request.Content.Headers.Add("Content-Range", $"bytes {offset}-{(nextOffset - 1)}/{size}");

                    var response = await client.SendAsync(request);
                    // The response is already read into memory, so the client and its connections
                    // can go.
                    client.Dispose();
                    if (!response.IsSuccessStatusCode)
                    {
                        // Reads the error body synchronously and expects a JSON error object with
                        // code and message, which become the exception text "code: message".
                        dynamic resp = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);

                        throw new System.Net.Http.HttpRequestException($"{resp.error.code}: {resp.error.message}");
                    }
                    offset += segmentSize;

                } while (size != nextOffset);
            }

        }
        #endregion

        #region request
        /// <summary>
        /// sendet den aufbereiteten Request ab
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        public async virtual Task<string> SendAsync(int rec = 0)
        {

            // Caps recursion: attempts with rec 0 to 5 are sent, and a seventh call returns ""
            // without sending. The same "" also means failure below.
            if (rec > 5)
            {
                return "";
            }

            // A new message is built on every attempt, because an HttpRequestMessage can be sent
            // only once.
            var hrm = new HttpRequestMessage(_httpMethod, _url);

            // With the ETag flag, an authenticated GET to the same URL fetches the current entity
            // tag. If-Match then makes the server apply the change only to that version, and
            // Prefer asks for the changed entity in the reply. If the GET fails, the request goes
            // without If-Match.
            if (_httpMethod == HttpMethod.Delete || _httpMethod == new HttpMethod("PATCH"))
            {
                if (_withETag)
                {
                    var delhrm = new HttpRequestMessage(HttpMethod.Get, _url);
                    await _graphServiceClient.AuthenticationProvider.AuthenticateRequestAsync(delhrm);
                    var etaResp = await _graphServiceClient.HttpProvider.SendAsync(delhrm);

                    if (etaResp.IsSuccessStatusCode)
                    {
                        hrm.Headers.IfMatch.Add(etaResp.Headers.ETag);
                        hrm.Headers.Add("Prefer", "return=representation");
                    }

                }

            }

            // Only bodied methods get the stored content; GET and DELETE ignore it. A copy is sent,
            // since sending may dispose the content and a retry sends it again.
            if (_httpMethod == HttpMethod.Post || _httpMethod == new HttpMethod("PATCH") || _httpMethod == HttpMethod.Put)
            {
                hrm.Content = new ByteArrayContent(await _httpContent.ReadAsByteArrayAsync());
                // Keeps the media type given to Post, Patch or Put on the copied body.
                hrm.Content.Headers.ContentType = _httpContent.Headers.ContentType;

            }
            try
            {
                await _graphServiceClient.AuthenticationProvider.AuthenticateRequestAsync(hrm);
                var resp = await _graphServiceClient.HttpProvider.SendAsync(hrm);

                // A success with a body returns the body text. A success without one, such as 204,
                // falls through and returns the status name, here "NoContent".
                if (resp.IsSuccessStatusCode)
                {
                    var contend = await resp.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(contend))
                    {
                        return contend;
                    }

                }
                else if (resp.StatusCode == (System.Net.HttpStatusCode)429)
                {

                    // Waits the Retry-After delta, or the time until its date, plus one second; a
                    // 429 without Retry-After returns "429" as the status text.
                    if (resp.Headers.RetryAfter != null)
                    {
                        // Example: a Retry-After of 5 seconds sleeps 6000 ms before the retry. A
                        // date already in the past is clamped to 0, giving a 1000 ms wait.
                        var wait = resp.Headers.RetryAfter.Delta ?? resp.Headers.RetryAfter.Date.Value - DateTimeOffset.UtcNow;
                        Thread.Sleep(Math.Max(0, (int)wait.TotalMilliseconds) + 1000);
                        return await SendAsync(rec + 1);
                    }

                }
                // Failures other than handled 429s return the status name, for example "NotFound",
                // so callers tell outcomes apart by this string.
                return resp.StatusCode.ToString();

            }
            catch (Exception ex)
            {
                // Recorded even when the request is retried below.
                LastException = ex;
                // Only errors whose message mentions "tooManyRetries" wait 10 seconds and count as
                // a further attempt. Every other error returns "", and its details stay in
                // LastException.
                if (ex.Message.Contains("tooManyRetries"))
                {
                    Thread.Sleep(10000);
                    return await SendAsync(rec + 1);

                }
                else
                {
                    return "";
                }
            }
        }


        #endregion
    }
}
