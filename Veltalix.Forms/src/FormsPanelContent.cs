using VueSharp;
using Xamarin.Forms;

using Veltalix.Forms.Core;
using Veltalix.Forms.Model;

namespace Veltalix.Forms
{
    public interface FormsPanelContent
    {
        Presenter Presenter { get; }

        /// <summary>
        /// The only settable member, so a container can be attached after construction.
        /// </summary>
        PanelContainerPresenter PanelContainer { get; set; }

        CollapsedPanelPresenter CollapsedView { get; }

        PanelConfiguration PanelConfiguration { get; }

        View Backdrop { get; }

        void PrepareContainer(PanelContainerPresenter container);

        /// <summary>
        /// Places the backdrop, the panel and its collapsed view in the layout, above the tab bar.
        /// </summary>
        void Mount(AbsoluteLayout layout, TabBarPresenter tabBar, View safeAreaPatch, bool mustResumePanelStep = false);
    }
}
