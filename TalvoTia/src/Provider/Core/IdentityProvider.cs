/*
 * Changes a customer's password or username, or requests a PIN, by customer id; each call is
 * asynchronous and returns a CallResult<bool>.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Model;

namespace TalvoTia.Provider.Core
{
    public interface IdentityProvider
    {
        Task<CallResult<bool>> ChangePassword(string customerId, string newPassword);
        Task<CallResult<bool>> ChangeUsername(string customerId, string newUsername);
        Task<CallResult<bool>> RequestPin(string customerId, string customerFirstName);
    }
}
