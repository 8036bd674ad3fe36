/*
 * Stands in for the identity API: each of the three operations returns an already completed
 * Succeeded result with value true, ignores its arguments and makes no network call.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Provider
{
    /// <summary>
    /// Test double whose changes and PIN requests always succeed.
    /// </summary>
    public class IdentityProviderFake : IdentityProvider
    {
        public Task<CallResult<bool>> ChangePassword(string customerId, string newPassword)
        {
            // Task.FromResult gives a finished task, so awaiting callers continue without waiting.
            return Task.FromResult(new CallResult<bool>(CallStatus.Succeeded, true));
        }

        public Task<CallResult<bool>> ChangeUsername(string customerId, string newUsername)
        {
            return Task.FromResult(new CallResult<bool>(CallStatus.Succeeded, true));
        }

        public Task<CallResult<bool>> RequestPin(string customerId, string customerFirstName)
        {
            return Task.FromResult(new CallResult<bool>(CallStatus.Succeeded, true));
        }
    }
}
