/*
 * Web view component variant that shows its content through a VeltalixWebViewMountablePresenter;
 * all navigation, token and result handling comes from the VeltalixWebViewComponent base class.
 */
namespace Veltalix.Forms {
    using Veltalix.Forms.Provider;
    using Veltalix.Forms.Service.Core;
    using VueSharp;

    public abstract class VeltalixWebViewMountableComponent<TState, TResult> : VeltalixWebViewComponent<TState, TResult>
	    where TState : VeltalixWebViewState where TResult : VeltalixWebViewResult {

		public VeltalixWebViewMountableComponent(VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, OutsideOpener outsideOpener) : base(veltalixConnectAuthorizationProvider, outsideOpener) { }

        protected override Presenter CreatePresenter() {
            return new VeltalixWebViewMountablePresenter();
        }
    }
}
