using Veltalix.Forms;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// The app's root page: the tab content fills the root layout, over which the router places the
    /// tab bar, panels and overlays.
    /// </summary>
    public class RootPage : RootPresenter
    {
        public AbsoluteLayout RootContainer { get; }

        public AbsoluteLayout TabContent { get; }

        public RootPage()
        {
            TabContent = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutFlags(TabContent, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(TabContent, new Rectangle(0, 0, 1, 1));

            RootContainer = new AbsoluteLayout();
            RootContainer.Children.Add(TabContent);
            Content = RootContainer;
        }
    }
}
