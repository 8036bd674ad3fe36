using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// Lets an asynchronous callback decide a WebView's Navigating event. An answer that is ready at
    /// once sets Cancel at once. A later answer comes after the event has returned, so the navigation
    /// is held (cancelled) meanwhile; when the answer allows it, the address is loaded again and its
    /// next Navigating event proceeds without asking.
    /// </summary>
    internal class WebNavigationHold
    {
        private string approvedUrl;

        /// <returns>Whether the navigation may go on.</returns>
        public async Task<bool> Decide(WebView webView, WebNavigatingEventArgs e, Func<string, Task<bool>> mayNavigate)
        {
            var url = e.Url;
            if (url != null && url == approvedUrl)
            {
                approvedUrl = null;
                return true;
            }

            var answer = mayNavigate(url);
            if (answer.IsCompleted)
            {
                e.Cancel = !answer.Result;
                return answer.Result;
            }

            e.Cancel = true;
            if (!await answer)
            {
                return false;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                approvedUrl = url;
                webView.Source = url;
            });
            return true;
        }
    }
}
