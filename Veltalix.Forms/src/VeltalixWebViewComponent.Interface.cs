/*
 * Web view component contract: turn a response into an ok flag and result, store a result, and
 * decide on navigation given an authorization provider.
 */
using System.Threading.Tasks;

using Veltalix.Forms.Provider;

namespace Veltalix.Forms
{
    public interface VeltalixWebViewComponent<TResult>
    {
        Task<(bool ok, TResult result)> HandleResult(VeltalixWebViewResponse response);

        void SetResult(TResult result);
        
        Task<bool> HandleNavigating(VeltalixConnectAuthorizationProvider authorizationProvider, string destinationUrl);
    }
}
