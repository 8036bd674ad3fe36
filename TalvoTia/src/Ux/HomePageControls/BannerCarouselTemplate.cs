/*
 * Content view adding no behaviour; its constructor just builds the markup-declared layout.
 */
using Veltalix.Forms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.HomePageControls
{
    public partial class BannerCarouselTemplate : ContentView
    {
        public BannerCarouselTemplate()
        {
            InitializeComponent();
        }
    }
}
