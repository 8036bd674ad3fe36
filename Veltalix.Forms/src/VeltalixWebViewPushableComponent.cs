/*
 * Web view component variant that shows its content through a VeltalixWebViewPushablePresenter;
 * all navigation, token and result handling comes from the VeltalixWebViewComponent base class.
 */
namespace Veltalix.Forms {
    using Veltalix.Forms.Provider;
    using Veltalix.Forms.Service.Core;
    using VueSharp;

    public abstract class VeltalixWebViewPushableComponent<TState, TResult> : VeltalixWebViewComponent<TState, TResult>
	    where TState : VeltalixWebViewState where TResult : VeltalixWebViewResult {

		public VeltalixWebViewPushableComponent(VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, OutsideOpener outsideOpener) : base(veltalixConnectAuthorizationProvider, outsideOpener) { }

        protected override Presenter CreatePresenter() {
            return new VeltalixWebViewPushablePresenter();
        }
    }
}
