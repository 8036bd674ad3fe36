/*
 * Fetches every gift card asynchronously, returning them in a CallResult, with no parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;

namespace TalvoTia.Provider.Core
{
    public interface GiftCardProvider
    {
        Task<CallResult<IEnumerable<GiftCard>>> GetGiftCards();
    }
}
