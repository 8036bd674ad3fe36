using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Model;

namespace Veltalix.Forms.Service
{
    /// <summary>
    /// Runs calls made with the customer's access token. When the server refuses the token, the
    /// credentials are refreshed once, stored, and the call is made again with the new token.
    /// </summary>
    public class AuthenticatedCall
    {
        private VeltalixConnectAuthorizationProvider AuthorizationProvider { get; }

        private Func<CustomerCredentials?> GetCredentials { get; }

        private Func<CustomerCredentials, Task> StoreCredentials { get; }

        public string AccessToken => GetCredentials()?.AccessToken;

        public AuthenticatedCall(VeltalixConnectAuthorizationProvider authorizationProvider, Func<CustomerCredentials?> getCredentials, Func<CustomerCredentials, Task> storeCredentials)
        {
            AuthorizationProvider = authorizationProvider;
            GetCredentials = getCredentials;
            StoreCredentials = storeCredentials;
        }

        /// <summary>
        /// The call must read the token when it runs, so that the retry sends the refreshed one.
        /// A refused token that cannot be refreshed ends with TokenExpired.
        /// </summary>
        public async Task<CallResult<T>> ExecuteCanRefresh<T>(Func<Task<T>> call, string callName = null)
        {
            var result = await Execute(call, callName);

            if (result.CallStatus.IsTokenExpiredStatus() && GetCredentials() is CustomerCredentials credentials)
            {
                var refreshed = await AuthorizationProvider.RefreshCustomerCredentials(credentials);

                if (refreshed.CallStatus == CallStatus.Success)
                {
                    await StoreCredentials(refreshed.Data);
                    result = await Execute(call, callName);
                }
            }

            return result;
        }

        private static async Task<CallResult<T>> Execute<T>(Func<Task<T>> call, string callName)
        {
            try
            {
                return new CallResult<T>(CallStatus.Success, await call());
            }
            catch (Exception exception)
            {
                Debug.WriteLine($"{callName}: {exception.Message}");
                return new CallResult<T>(exception.ToCallStatus(), default);
            }
        }
    }
}
