using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Row of the notifications list, bound to a DisplayNotificationCell: the badge in the
    /// read or unread colour beside the subject and the summary, on the row's background.
    /// </summary>
    public class NotificationCell : StackLayout
    {
        public NotificationCell()
        {
            Orientation = StackOrientation.Horizontal;
            Padding = new Thickness(30, 18);
            Spacing = 12;
            this.SetBinding(BackgroundColorProperty, "BackgroundColor");

            var badge = new BoxView { WidthRequest = 10, HeightRequest = 10, CornerRadius = 5, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 5, 0, 0) };
            badge.SetBinding(BoxView.ColorProperty, "BadgeColor");
            var title = new Label { FontSize = 16, FontFamily = (string)Application.Current.Resources["MontserratBold"], TextColor = (Color)Application.Current.Resources["h1Color"] };
            title.SetBinding(Label.TextProperty, "Title");
            var subtitle = new Label { FontSize = 14, FontFamily = (string)Application.Current.Resources["MontserratRegular"], TextColor = (Color)Application.Current.Resources["brownish_grey"] };
            subtitle.SetBinding(Label.TextProperty, "Subtitle");

            Children.Add(badge);
            Children.Add(new StackLayout { Spacing = 4, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { title, subtitle } });
        }
    }
}
