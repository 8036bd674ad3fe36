/*
 * Shows a courtesy page built from a CourtesyPageConfiguration and completes with a RetryMode. The
 * retry action yields RetryGetData, and going back yields RetrySignin. Configure hands both
 * handlers to the page, Initialize passes the configuration on, and PresentInternal tells the page
 * it is shown.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using VueSharp;
using TalvoTia.Store;
using TalvoTia.Ux;


using TalvoTia.Model;

namespace TalvoTia.Vue
{
    public class CourtesyPageComponent : MainPageComponent<CourtesyPageConfiguration, RetryMode>
    {
        private TalvoTiaStore Store { get; set; }

        private string Pin { get; set; }

        private CourtesyPage CourtesyPage => Presenter as CourtesyPage;

        public CourtesyPageComponent(TalvoTiaStore store)
        {
            this.Store = store;
        }

        protected override Task Configure(CourtesyPageConfiguration state)
        {
            CourtesyPage.Configure(
                HandleRetry,
                HandleBackToSignin);

            return Task.CompletedTask;
        }
        protected override VueSharp.Presenter CreatePresenter() => new CourtesyPage();

        protected override Task Initialize(CourtesyPageConfiguration state)
        {
            CourtesyPage.Initialize(state);
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            CourtesyPage.OnPresent();
            return Task.CompletedTask;
        }

        private void HandleBackToSignin() => CompletionSource.TrySetResult(RetryMode.RetrySignin);

        /// <summary>
        /// Written as a Task-returning callback, while the back-to-sign-in handler is a plain void
        /// method. Both only complete the component.
        /// </summary>
        private Task HandleRetry()
        {
            CompletionSource.TrySetResult(RetryMode.RetryGetData);
            return Task.CompletedTask;
        }
    }
}
