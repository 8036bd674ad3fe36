using System;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;

namespace Veltalix.Forms.Provider.Core
{
    /// <summary>
    /// Base of the providers that call the mobile API with the customer's token.
    /// </summary>
    public abstract class MobileApiProvider : ApiProvider
    {
        /// <summary>
        /// The setting TALVOTIA_SERVER, when set, is the server in place of the app's own.
        /// </summary>
        private static readonly string ApiRoot = Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://api.example/mobile/v1";

        protected AuthenticatedCall AuthenticatedCall { get; }

        public string AccessToken => AuthenticatedCall.AccessToken;

        public string ClientId => "<client-id>";

        public string ClientSecret => "<client-secret>";

        protected MobileApiProvider(bool isMocked, Bootstrapper bootstrapper, AuthenticatedCall authenticatedCall)
        {
            AuthenticatedCall = authenticatedCall;
        }

        protected string GetApiRoot() => ApiRoot;

        /// <summary>
        /// A failed call comes back as its status, never as an exception; a refused token is
        /// refreshed once and the call made again.
        /// </summary>
        protected Task<CallResult<T>> ExecuteAuthenticatedCall<T>(Func<Task<T>> call, string callName = null) =>
            AuthenticatedCall.ExecuteCanRefresh(call, callName);
    }
}
