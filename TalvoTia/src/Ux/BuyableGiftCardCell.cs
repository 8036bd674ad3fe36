/*
 * Builds a fixed horizontal row: an image and two stacked labels that bind by path to ImageUrl,
 * Title and Amount of the cell's binding context. Its colours are looked up in the application's
 * resources when the cell is built.
 */
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Row of a gift card that can be bought: its image, Title and Amount.
    /// </summary>
    public class BuyableGiftCardCell : ViewCell
    {
        public BuyableGiftCardCell()
        {
            var image = new Image { WidthRequest = 60, HeightRequest = 40 };
            image.SetBinding(Image.SourceProperty, "ImageUrl");
            var title = new Label { FontSize = 14, TextColor = (Color)Application.Current.Resources["black"] };
            title.SetBinding(Label.TextProperty, "Title");
            // Amount is shown as given, so any currency formatting must come with the bound value.
            var amount = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["brownish_grey"] };
            amount.SetBinding(Label.TextProperty, "Amount");
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 10),
                Children = { image, new StackLayout { Children = { title, amount } } }
            };
        }
    }
}
