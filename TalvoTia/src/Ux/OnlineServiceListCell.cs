/*
 * A ContentView with Title and Category bindable properties. The two labels inside bind to those
 * properties with the view as the source, so a list template sets or binds them on the cell and
 * the labels follow.
 */
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Row of the online services list: the category above the service's name.
    /// </summary>
    public class OnlineServiceListCell : ContentView
    {
        /// <summary>
        /// No default value, so Title starts null and its label empty until set.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(OnlineServiceListCell));

        public static readonly BindableProperty CategoryProperty =
            BindableProperty.Create(nameof(Category), typeof(string), typeof(OnlineServiceListCell));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Category
        {
            get => (string)GetValue(CategoryProperty);
            set => SetValue(CategoryProperty, value);
        }

        public OnlineServiceListCell()
        {
            var categoryLabel = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["brownish_grey"] };
            categoryLabel.SetBinding(Label.TextProperty, new Binding(nameof(Category), source: this));
            var titleLabel = new Label { FontSize = 16, TextColor = (Color)Application.Current.Resources["black"] };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            // The category label is added first, so it sits above the title, with 4 units of
            // spacing between them.
            Content = new StackLayout { Padding = new Thickness(30, 15), Spacing = 4, Children = { categoryLabel, titleLabel } };
        }
    }
}
