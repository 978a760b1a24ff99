// Stand-in for the Microsoft Graph client library, which no registry here serves: the typed
// request builders that RaldeTro calls, each building the REST URL under v1.0 and sending
// camelCase JSON through the client's providers.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    public class GraphServiceClient
    {
        public const string BaseUrl = "https://graph.microsoft.com/v1.0";

        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// The provider is fixed here. The library's client also takes an IHttpProvider of the
        /// caller's choosing, and its default pipeline retries throttled requests and follows
        /// redirects, which this one does not.
        /// </summary>
        public IHttpProvider HttpProvider { get; } = new HttpProvider();

        public UsersRequestBuilder Users => new UsersRequestBuilder(this, BaseUrl + "/users");

        public CollectionRequestBuilder<Application, CollectionPage<Application>> Applications =>
            new CollectionRequestBuilder<Application, CollectionPage<Application>>(this, BaseUrl + "/applications");
    }

    public class RequestBuilder
    {
        protected RequestBuilder(GraphServiceClient client, string requestUrl)
        {
            Client = client;
            RequestUrl = requestUrl;
        }

        protected GraphServiceClient Client { get; }

        public string RequestUrl { get; }
    }

    public class CollectionRequestBuilder<T, TPage> : RequestBuilder where TPage : CollectionPage<T>, new()
    {
        public CollectionRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public CollectionRequest<T, TPage> Request() => new CollectionRequest<T, TPage>(Client, RequestUrl);
    }

    public class UsersRequestBuilder : CollectionRequestBuilder<User, GraphServiceUsersCollectionPage>
    {
        public UsersRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public UserRequestBuilder this[string id] => new UserRequestBuilder(Client, RequestUrl + "/" + id);
    }

    public class UserRequestBuilder : RequestBuilder
    {
        public UserRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public CollectionRequestBuilder<Event, CollectionPage<Event>> Events =>
            new CollectionRequestBuilder<Event, CollectionPage<Event>>(Client, RequestUrl + "/events");

        public MessagesRequestBuilder Messages => new MessagesRequestBuilder(Client, RequestUrl + "/messages");
    }

    public class MessagesRequestBuilder : CollectionRequestBuilder<Message, CollectionPage<Message>>
    {
        public MessagesRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public MessageRequestBuilder this[string id] => new MessageRequestBuilder(Client, RequestUrl + "/" + id);
    }

    public class MessageRequestBuilder : RequestBuilder
    {
        public MessageRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public GraphRequest Request() => new GraphRequest(Client, RequestUrl);

        public ActionRequestBuilder<object> Send() => new ActionRequestBuilder<object>(Client, RequestUrl + "/send", null);

        public AttachmentsRequestBuilder Attachments => new AttachmentsRequestBuilder(Client, RequestUrl + "/attachments");
    }

    public class AttachmentsRequestBuilder : CollectionRequestBuilder<Attachment, MessageAttachmentsCollectionPage>
    {
        public AttachmentsRequestBuilder(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public ActionRequestBuilder<UploadSession> CreateUploadSession(AttachmentItem attachmentItem) =>
            new ActionRequestBuilder<UploadSession>(Client, RequestUrl + "/createUploadSession", new { AttachmentItem = attachmentItem });
    }

    public class ActionRequestBuilder<TResult> : RequestBuilder
    {
        private readonly object _body;

        public ActionRequestBuilder(GraphServiceClient client, string requestUrl, object body) : base(client, requestUrl)
        {
            _body = body;
        }

        public ActionRequest<TResult> Request() => new ActionRequest<TResult>(Client, RequestUrl, _body);
    }

    /// <summary>
    /// Authenticates and sends one request; an error status throws ServiceException with the
    /// code and message of Graph's error body.
    /// </summary>
    public class GraphRequest
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        };

        private readonly GraphServiceClient _client;

        public GraphRequest(GraphServiceClient client, string requestUrl)
        {
            _client = client;
            RequestUrl = requestUrl;
        }

        public string RequestUrl { get; protected set; }

        public Task DeleteAsync() => SendAsync<object>(HttpMethod.Delete, null);

        protected async Task<TResult> SendAsync<TResult>(HttpMethod method, object body)
        {
            var request = new HttpRequestMessage(method, RequestUrl);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, Settings), Encoding.UTF8, "application/json");
            }
            else if (method == HttpMethod.Post)
            {
                request.Content = new StringContent("", Encoding.UTF8, "application/json");
            }
            await _client.AuthenticationProvider.AuthenticateRequestAsync(request);
            var response = await _client.HttpProvider.SendAsync(request);
            var text = response.Content == null ? "" : await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                Error error = null;
                try
                {
                    error = JObject.Parse(text)["error"]?.ToObject<Error>(JsonSerializer.Create(Settings));
                }
                catch (JsonException)
                {
                }
                throw new ServiceException(error ?? new Error { Code = response.StatusCode.ToString(), Message = text });
            }
            return string.IsNullOrEmpty(text) ? default(TResult) : JsonConvert.DeserializeObject<TResult>(text, Settings);
        }
    }

    public class CollectionRequest<T, TPage> : GraphRequest where TPage : CollectionPage<T>, new()
    {
        public CollectionRequest(GraphServiceClient client, string requestUrl) : base(client, requestUrl)
        {
        }

        public CollectionRequest<T, TPage> Filter(string value)
        {
            // The filter is escaped and appended to the URL at once. The library instead keeps it
            // as a query option and builds the query string when the request is sent.
            RequestUrl += "?$filter=" + Uri.EscapeDataString(value);
            return this;
        }

        public Task<T> AddAsync(T item) => SendAsync<T>(HttpMethod.Post, item);

        public async Task<TPage> GetAsync()
        {
            var page = new TPage();
            page.AddRange((await SendAsync<CollectionResponse>(HttpMethod.Get, null)).Value);
            return page;
        }

        private class CollectionResponse
        {
            public List<T> Value { get; set; } = new List<T>();
        }
    }

    public class ActionRequest<TResult> : GraphRequest
    {
        private readonly object _body;

        public ActionRequest(GraphServiceClient client, string requestUrl, object body) : base(client, requestUrl)
        {
            _body = body;
        }

        public Task<TResult> PostAsync() => SendAsync<TResult>(HttpMethod.Post, _body);
    }
}
