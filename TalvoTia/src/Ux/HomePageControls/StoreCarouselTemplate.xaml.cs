/*
 * Code-behind for a ContentView whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.HomePageControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreCarouselTemplate : ContentView
    {
        public StoreCarouselTemplate()
        {
            // Builds the views declared in the XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
