/*
 * Exposes two bindable properties that the row's own check box and label bind to, with the cell
 * itself as the source. Setting or binding Box and CardInfo on the cell therefore updates the row.
 */
using Xamarin.Forms;

namespace TalvoTia.Ux.HomePageControls
{
    /// <summary>
    /// List row with a check box (Box) beside a text (CardInfo).
    /// </summary>
    public class RadioBoxControl : ViewCell
    {
        public static readonly BindableProperty BoxProperty =
            BindableProperty.Create(nameof(Box), typeof(bool), typeof(RadioBoxControl), false);

        public static readonly BindableProperty CardInfoProperty =
            BindableProperty.Create(nameof(CardInfo), typeof(string), typeof(RadioBoxControl));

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

        public RadioBoxControl()
        {
            var box = new CheckBox();
            // Ticking the box writes back into Box. The value reaches an outer source only if that
            // binding is TwoWay too, since BoxProperty's default mode is OneWay.
            box.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(Box), BindingMode.TwoWay, source: this));
            var info = new Label { VerticalTextAlignment = TextAlignment.Center };
            info.SetBinding(Label.TextProperty, new Binding(nameof(CardInfo), source: this));
            View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(30, 10), Children = { box, info } };
        }
    }
}
