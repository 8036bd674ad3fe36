using Veltalix.Forms;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// The UiKit's test of a pushed screen: a title and the link back.
    /// </summary>
    public class TestPushablePresenter : PushablePresenter
    {
        public TestPushablePresenter()
        {
            BackgroundColor = (Color)Application.Current.Resources["whiteTwo"];
            var back = new Label { Text = "Indietro", Style = (Style)Application.Current.Resources["LinkLabel"] };
            back.GestureRecognizers.Add(new TapGestureRecognizer { Command = BackCommand });
            var content = new StackLayout { Padding = new Thickness(30), Children = { back, new Label { Text = "Test push" } } };
            Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }
    }
}
