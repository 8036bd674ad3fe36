/*
 * Content view with no behaviour of its own; construction only loads its XAML-declared layout.
 */
using Veltalix.Forms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.HomePageControls
{
    public partial class GiftCardCoverFlowTemplate : ContentView
    {
        public GiftCardCoverFlowTemplate()
        {
            InitializeComponent();
        }
    }
}
