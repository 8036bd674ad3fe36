using Xamarin.Forms;
using VueSharp;
using NGettext;
using Bogus;
using TalvoTia.Model;
using PropertyChanged;

namespace TalvoTia.Ux
{
    [AddINotifyPropertyChangedInterface]
    public partial class UiKitPage : ContentPage, Presenter
    {
    }
}
