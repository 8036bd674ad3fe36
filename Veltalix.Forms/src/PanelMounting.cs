using Xamarin.Forms;

namespace Veltalix.Forms
{
    internal static class PanelMounting
    {
        /// <summary>
        /// The panel's presenter goes into a new container the first time. The backdrop covers the
        /// layout, the panel and the collapsed view sit at its bottom, above the tab bar, which
        /// stays on top together with the safe area patch.
        /// </summary>
        internal static void Mount(FormsPanelContent panel, AbsoluteLayout layout, TabBarPresenter tabBar, View safeAreaPatch)
        {
            if (panel.PanelContainer == null)
            {
                panel.PrepareContainer(new PanelContainerPresenter { Content = panel.Presenter as View });
            }

            var bottomMargin = new Thickness(0, 0, 0, tabBar != null ? tabBar.TabBarHeight : 0);

            Add(layout, panel.Backdrop, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            panel.PanelContainer.Margin = bottomMargin;
            Add(layout, panel.PanelContainer, new Rectangle(0, 1, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            if (panel.CollapsedView is View collapsedView)
            {
                collapsedView.Margin = bottomMargin;
                Add(layout, collapsedView, new Rectangle(0, 1, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
                collapsedView.IsVisible = false;
            }

            foreach (var onTop in new View[] { tabBar, safeAreaPatch })
            {
                if (onTop != null && layout.Children.Contains(onTop))
                {
                    layout.RaiseChild(onTop);
                }
            }
        }

        private static void Add(AbsoluteLayout layout, View view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            if (view == null)
            {
                return;
            }

            view.IsVisible = true;

            if (layout.Children.Contains(view))
            {
                layout.RaiseChild(view);
                return;
            }

            AbsoluteLayout.SetLayoutBounds(view, bounds);
            AbsoluteLayout.SetLayoutFlags(view, flags);
            layout.Children.Add(view);
        }
    }
}
