/*
 * Declares a layout presenter that is given a Xamarin.Forms Command through Configure and an
 * enabled flag through Update.
 */
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms.Core
{
    public interface CollapsedPanelPresenter : LayoutPresenter, ILayout
    {
        void Configure(Command clickCommand);
        void Update(bool isEnabled);
    }
}
