using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// A notice bar over the page. It goes away by itself after a few seconds, or when tapped; the
    /// result is then true.
    /// </summary>
    public abstract class SnackbarComponent : OverlayComponent<SnackbarConfiguration, bool>
    {
        private const int DisplayMilliseconds = 3000;

        private SnackbarPresenter SnackbarPresenter => Presenter as SnackbarPresenter;

        public override View Backdrop => null;

        protected override Task Initialize(SnackbarConfiguration state)
        {
            SnackbarPresenter.Initialize(state.Text);

            return Task.CompletedTask;
        }

        protected override Task Configure(SnackbarConfiguration state)
        {
            SnackbarPresenter.Configure(() => CompletionSource?.TrySetResult(true));

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            var completion = CompletionSource;
            Task.Delay(DisplayMilliseconds).ContinueWith(_ => completion.TrySetResult(true));

            return Task.CompletedTask;
        }
    }
}
