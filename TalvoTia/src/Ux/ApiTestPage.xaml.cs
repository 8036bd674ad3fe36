/*
 * Xamarin.Forms page, usable as a Presenter, whose constructor only loads its XAML layout.
 */
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public partial class ApiTestPage : ContentPage, Presenter
    {
        public ApiTestPage()
        {
            InitializeComponent();
        }

    }
}
