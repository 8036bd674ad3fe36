/*
 * Presenter for a web view: initialized with a source type and source, configured with navigating
 * and navigated callbacks, and reloadable.
 */
using System;
using System.Dynamic;

using Xamarin.Forms;
using VueSharp;

namespace Veltalix.Forms
{
    public interface VeltalixWebViewPresenter : Presenter
    {
        void Initialize(VeltalixWebViewSourceType sourceType, string source);

        void Configure(Func<string, System.Threading.Tasks.Task<bool>> handleNavigating, Action<WebNavigationResult, string> handleNavigated);

        void Reload();
    }
}
