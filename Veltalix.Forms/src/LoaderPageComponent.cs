/*
 * Main page component that shows a LoaderPage presenter; its lifecycle hooks finish at once, and
 * Start and Stop go to the page, skipped when the presenter is not a LoaderPage.
 */
namespace Veltalix.Forms {
    using System.Threading.Tasks;
    using VueSharp;

    public class LoaderPageComponent: MainPageComponent<bool, bool> {
		private LoaderPage LoaderPage => this.Presenter as LoaderPage;

		public LoaderPageComponent() { }

		protected override Presenter CreatePresenter() {
			return new LoaderPage();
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

        public void Stop() {
			this.LoaderPage?.Stop();
        }

        public void Start() {
			this.LoaderPage?.Start();
		}
	}
}
