/*
 * Calls the voucher endpoints under users/{customerId}/wallets/{accountId}/vouchers to create,
 * delete and look up a voucher. Each public method hands a TryAnd method to the base class's
 * ExecuteAuthenticatedCall, which turns its result into a CallResult. The TryAnd methods build the
 * URL from GetApiRoot, add headers with WithAuthenticatedHeaders and map the response DTO to a
 * model.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Flurl;
using Flurl.Http;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class VoucherProviderApi : TalvoTiaApiProvider, VoucherProvider
    {
        public VoucherProviderApi(
            bool isMocked,
            Bootstrapper bootstrapper,
            TalvoTiaStore store,
            AuthenticatedCall authenticatedCall) :
            base(isMocked, bootstrapper, store, authenticatedCall)
        {
        }

       
        public Task<CallResult<Voucher>> PostVoucher(string customerId, string accountId, decimal amount)
        {
            return ExecuteAuthenticatedCall(() => TryAndPostVoucher(customerId, accountId, amount));
        }

        public Task<CallResult<bool>> DeleteVoucher(string customerId, string accountId, string voucherId)
        {
            return ExecuteAuthenticatedCall(() => TryAndDeleteVoucher(customerId, accountId, voucherId));
        }

        public Task<CallResult<Voucher?>> GetExistingVoucher(string customerId, string accountId)
        {
            return ExecuteAuthenticatedCall(() => TryAndGetExistingVoucher(customerId, accountId));
        }

        public async Task<bool> TryAndDeleteVoucher(string customerId, string accountId, string voucherId)
        {
            // The route ends in vouchers/{voucherId}. A failing request makes DeleteAsync throw,
            // so the method returns true only when the delete went through.
            await GetApiRoot()
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("wallets")
                .AppendPathSegment(accountId)
                .AppendPathSegment("vouchers")
                .AppendPathSegment(voucherId)
                .WithAuthenticatedHeaders(this)
                .DeleteAsync();

            return true;
        }

        public async Task<Voucher> TryAndPostVoucher(string customerId, string accountId, decimal amount)
        {
            var apiRoot = GetApiRoot();

            // The amount is sent as the JSON body of a POST to vouchers/actions/generate, and the
            // created voucher comes back inside the data field of the response.
            var voucherRequest = new DtoVoucherRequest(amount);

            var voucherRoot = await apiRoot
                .AppendPathSegment("users")
                .AppendPathSegment(customerId)
                .AppendPathSegment("wallets")
                .AppendPathSegment(accountId)
                .AppendPathSegment("vouchers")
                .AppendPathSegment("actions")
                .AppendPathSegment("generate")
                .WithAuthenticatedHeaders(this)
                .PostJsonAsync(voucherRequest)

                .ReceiveJson<DtoVoucherRoot>();

            return voucherRoot.data.ToVoucher();
        }

        /// <summary>
        /// A 404 from check-voucher means that no voucher exists, so the method returns null
        /// instead of failing.
        /// </summary>
        public async Task<Voucher?> TryAndGetExistingVoucher(string customerId, string accountId)
        {
            Voucher? voucher = null;

            try
            {
                var voucherRoot = await GetApiRoot()
                    .AppendPathSegment("users")
                    .AppendPathSegment(customerId)
                    .AppendPathSegment("wallets")
                    .AppendPathSegment(accountId)
                    .AppendPathSegment("vouchers")
                    .AppendPathSegment("actions")
                    .AppendPathSegment("check-voucher")
                    .WithAuthenticatedHeaders(this)
                    .GetJsonAsync<DtoVoucherRoot>();

                // This line runs only after a successful response, and the mapped voucher replaces
                // the null default.
                voucher = voucherRoot.data.ToVoucher();
            }
            catch (FlurlHttpException e)
            {
                // Any other status is thrown again to the caller. So is a failure with no
                // response, because Response is then null and the comparison is true.
                if (e.Call.Response?.StatusCode != 404)
                {
                    throw e;
                }
            }

            return voucher;
        }
    }
}
