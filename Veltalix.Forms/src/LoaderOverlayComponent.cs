/*
 * Overlay component with a bool state and a bool result whose lifecycle hooks all finish at once;
 * it only forwards Start and Stop to its loader presenter and completes the overlay with true on
 * Dismiss.
 */
namespace Veltalix.Forms {
    using System.Threading.Tasks;
    using VueSharp;
    using Xamarin.Forms;

    public class LoaderOverlayComponent : OverlayComponent<bool, bool> {
        /// <summary>
        /// Null when the created presenter is not a LoaderOverlayPresenter, in which case Start and
        /// Stop do nothing.
        /// </summary>
        private LoaderOverlayPresenter LoaderOverlay => this.Presenter as LoaderOverlayPresenter;

        /// <summary>
        /// No backdrop view is supplied behind the overlay.
        /// </summary>
        public override View Backdrop => null;

        public LoaderOverlayComponent() { }

        protected override Presenter CreatePresenter() {
            return new LoaderOverlayPresenter();
        }

        protected override Task Initialize(bool state) {
            return Task.CompletedTask;
        }

        protected override Task Configure(bool state) {
            return Task.CompletedTask;
        }

        protected override Task PresentInternal() {
            return Task.CompletedTask;
        }

        public void Dismiss() {
            CompletionSource?.TrySetResult(true);
        }

        public void Stop() {
            LoaderOverlay?.Stop();
        }

        public void Start() {
            LoaderOverlay?.Start();
        }
    }
}
