// Stand-in for the Microsoft Graph client library and Microsoft.Graph.Auth, which no registry
// here serves: the providers that put a bearer token on each request and send it.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public interface IHttpProvider
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request) => _authenticate(request);
    }

    /// <summary>
    /// Sends the request as it is and hands back the response as it comes, errors included.
    /// </summary>
    public class HttpProvider : IHttpProvider
    {
        private static readonly HttpClient Client = new HttpClient();

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) => Client.SendAsync(request);
    }
}

namespace Microsoft.Graph.Auth
{
    /// <summary>
    /// Puts the token that MSAL's client-credentials flow gives for the scope on each request.
    /// </summary>
    public class ClientCredentialProvider : IAuthenticationProvider
    {
        private readonly IConfidentialClientApplication _application;
        private readonly string _scope;

        public ClientCredentialProvider(IConfidentialClientApplication application, string scope)
        {
            _application = application;
            _scope = scope;
        }

        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            var result = await _application.AcquireTokenForClient(new[] { _scope }).ExecuteAsync();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
        }
    }
}
