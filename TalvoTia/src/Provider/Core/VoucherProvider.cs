/*
 * Creates, looks up and deletes a voucher for a customer account asynchronously; the lookup's
 * CallResult may hold a null voucher.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;

namespace TalvoTia.Provider.Core
{
    public interface VoucherProvider
    {
        Task<CallResult<Voucher>> PostVoucher(string customerId, string accountId, decimal amount);
        Task<CallResult<Voucher?>> GetExistingVoucher(string customerId, string accountId);
        Task<CallResult<bool>> DeleteVoucher(string customerId, string accountId, string voucherId);
    }
}
