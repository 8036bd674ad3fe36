/*
 * Sends three account actions for a customer to the backend: password change, username change and
 * PIN request. Each public method passes a TryAnd method to ExecuteAuthenticatedCall from the base
 * provider, which produces the CallResult. The TryAnd methods POST a small DTO to
 * users/{customerId}/actions/{action}. Before posting, the PIN request also reads a PIN through
 * the utilizer provider and the language through the locale provider.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using Flurl;
using Flurl.Http;
using TalvoTia.Dto;
using TalvoTia.Provider.Core;
using TalvoTia.Store;

namespace TalvoTia.Provider
{
    public class IdentityProviderApi : TalvoTiaApiProvider, IdentityProvider
    {
        private LocaleProvider LocaleProvider { get; }
        private ConfigurationProvider ConfigurationProvider { get; }
        private UtilizerProvider UtilizerProvider { get; }
        public IdentityProviderApi(
            bool isMocked,
            Bootstrapper bootstrapper,
            TalvoTiaStore store,
            LocaleProvider localeProvider,
            ConfigurationProvider configurationProvider,
            UtilizerProvider utilizerProvider,
            AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, store, authenticatedCall)
        {
            this.UtilizerProvider = utilizerProvider;
            this.LocaleProvider = localeProvider;
            this.ConfigurationProvider = configurationProvider;
        }

        public Task<CallResult<bool>> ChangePassword(string customerId, string newPassword)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndChangePassword(customerId, newPassword), nameof(IdentityProviderApi.ChangePassword));
        }

        public Task<CallResult<bool>> ChangeUsername(string customerId, string newUsername)
        {
            return ExecuteAuthenticatedCall(
                () => TryAndChangeUsername(customerId, newUsername), nameof(IdentityProviderApi.ChangeUsername));
        }

        public Task<CallResult<bool>> RequestPin(string customerId, string customerFirstName)
        {
            return ExecuteAuthenticatedCall(() => TryAndRequestPin(customerId, customerFirstName), nameof(IdentityProviderApi.RequestPin));
        }

        /// <summary>
        /// Nothing in this method yields false, so a failed POST can only surface as an exception
        /// from the awaited call.
        /// </summary>
        private async Task<bool> TryAndChangePassword(string customerId, string newPassword)
        {
            var apiRoot = GetApiRoot();

            var dto = new DtoNewPassword(newPassword);

            await apiRoot
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("actions")
                .AppendPathSegment("change-password")
                .WithAuthenticatedHeaders(this)
                .PostJsonAsync(dto);

            return true;
        }

        /// <summary>
        /// Follows the password change exactly, but uses the change-username action and a
        /// DtoNewUsername body.
        /// </summary>
        private async Task<bool> TryAndChangeUsername(string customerId, string newUsername)
        {
            var apiRoot = GetApiRoot();

            var dto = new DtoNewUsername(newUsername);

            await apiRoot
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("actions")
                .AppendPathSegment("change-username")
                .WithAuthenticatedHeaders(this)
                .PostJsonAsync(dto);

            return true;
        }

        private async Task<bool> TryAndRequestPin(string customerId, string customerFirstName)
        {
            // The PIN lookup uses the customer id from the store's current credentials; the
            // customerId argument appears only in the request path.
            var pin = await UtilizerProvider.GetCustomerPin(Store.ProfileModule.State.CurrentCustomerCredentials.Value.CustomerId);
            // With no PIN nothing is posted, yet the method still returns true.
            if(pin != null) {
                
                var apiRoot = GetApiRoot();

                var locale = await GetFormattedLocale();

                var dto = new DtoPinRequest(pin, locale, customerFirstName);
                
                // This request uses unauthenticated headers even though it runs inside
                // ExecuteAuthenticatedCall.
                await apiRoot
                    .AppendPathSegment("users")
                    .AppendPathSegment(customerId)
                    .AppendPathSegment("actions")
                    .AppendPathSegment("request-pin")
                    .WithUnauthenticatedHeaders(this)
                    .PostJsonAsync(dto);
            }

            return true;
        }

        /// <summary>
        /// Lowercases the locale provider's two-letter ISO language name, so "IT" becomes "it",
        /// before it goes into the PIN request body.
        /// </summary>
        private async Task<string> GetFormattedLocale()
        {
            var locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
            return locale.ToLower();
        }

    }
}
