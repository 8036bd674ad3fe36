/*
 * Shows a popup as an overlay whose result is the popup's show-again criteria. Initialize keeps
 * the configuration and close action and subscribes to the sink's force-close event; Configure
 * records the tagging info and hooks the presenter's outside tap. The presenter reports criteria
 * through UpdateShowAgainCriteria, and every close path completes the result with the latest
 * value.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using VueSharp;
using Xamarin.Forms;
namespace Veltalix.Forms
{
    public abstract class PopupComponent : OverlayComponent<PopupConfiguration, PopupShowAgainCriteria>
    {
        public PopupComponent() : base()
        {
        }

        PopupPresenter PopupPresenter => Presenter as PopupPresenter;

        Action OnCloseAction { get; set; }
        public PopupTaggingInfo? PopupTaggingInfo { get; set; }
        PopupConfiguration State { get; set; }
        public SinkComponent SinkComponent { get; set; }
        protected PopupShowAgainCriteria ShowAgainCriteria { get; set; }

        /// <summary>
        /// The popup presenter is its own backdrop; null when the presenter is another type.
        /// </summary>
        public override View Backdrop => Presenter as PopupPresenter;

        protected override Task Configure(PopupConfiguration state)
        {
            this.PopupTaggingInfo = state.PopupTaggingInfo;
            this.PopupPresenter.Configure(HandleTappedOutside);

            return Task.CompletedTask;
        }

        protected override Task Initialize(PopupConfiguration state)
        {
            State = state;
            OnCloseAction = state.OnCloseAction;
            SinkComponent = state.SinkComponent;
            if (SinkComponent != null)
                SinkComponent.ForceCloseRaised += HandleForceClose;

            this.PopupPresenter.Initialize(state, UpdateShowAgainCriteria);

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            if (SinkComponent != null)
                SinkComponent.ForceCloseRaised -= HandleForceClose;
            this.PopupTaggingInfo = null;
        }

        private void HandleForceClose(object sender, EventArgs e)
        {
            // TrySetResult keeps only the first completion, so a force close after another close
            // is ignored.
            CompletionSource.TrySetResult(ShowAgainCriteria);
        }

        /// <summary>
        /// The configured close action runs even when the result was already set.
        /// </summary>
        protected void HandleTappedOutside()
        {
            HandleClosePopup();

            if (OnCloseAction != null)
                OnCloseAction();
        }

        /// <summary>
        /// If the presenter never reported criteria, the result is the type's default value.
        /// </summary>
        protected void HandleClosePopup()
        {
            CompletionSource.TrySetResult(ShowAgainCriteria);
        }

        private void UpdateShowAgainCriteria(PopupShowAgainCriteria criteria)
        {
            ShowAgainCriteria = criteria;
        }
    }
}
