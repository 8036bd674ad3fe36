using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Row of an address search: the bound item's Address.
    /// </summary>
    public class AddressSearchListCell : StackLayout
    {
        public AddressSearchListCell()
        {
            Padding = new Thickness(14, 15);
            var address = new Label { FontSize = 14, TextColor = (Color)Application.Current.Resources["black"] };
            address.SetBinding(Label.TextProperty, "Address");
            Children.Add(address);
        }
    }
}
