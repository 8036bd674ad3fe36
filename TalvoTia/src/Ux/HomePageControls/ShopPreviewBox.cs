/*
 * A row that shows one label bound to its own CardInfo property, with the cell as the binding
 * source, so a value set on the cell from outside reaches the label.
 */
using Xamarin.Forms;

namespace TalvoTia.Ux.HomePageControls
{
    /// <summary>
    /// List row previewing a shop: its text (CardInfo); Box tells whether it is selected.
    /// </summary>
    public class ShopPreviewBox : ViewCell
    {
        public static readonly BindableProperty BoxProperty =
            BindableProperty.Create(nameof(Box), typeof(bool), typeof(ShopPreviewBox), false);

        /// <summary>
        /// No default value, so the label stays empty until CardInfo is set.
        /// </summary>
        public static readonly BindableProperty CardInfoProperty =
            BindableProperty.Create(nameof(CardInfo), typeof(string), typeof(ShopPreviewBox));

        public bool Box
        {
            get => (bool)GetValue(BoxProperty);
            set => SetValue(BoxProperty, value);
        }

        public string CardInfo
        {
            get => (string)GetValue(CardInfoProperty);
            set => SetValue(CardInfoProperty, value);
        }

        public ShopPreviewBox()
        {
            var info = new Label { FontSize = 14 };
            info.SetBinding(Label.TextProperty, new Binding(nameof(CardInfo), source: this));
            // The padding (14, 15) is the same as the rows of AddressSearchListCell.
            View = new StackLayout { Padding = new Thickness(14, 15), Children = { info } };
        }
    }
}
