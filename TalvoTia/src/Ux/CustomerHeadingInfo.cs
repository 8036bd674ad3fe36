/*
 * Builds the heading once in the constructor. Initialize fills it from a DisplayCustomer and sets
 * which optional parts show. Configure supplies the async action behind the change-user link, and
 * ApplyLocalization replaces the link's Italian default text with the catalog's translation. The
 * link's tap always goes through HandleChangeUserTapped, so Configure may be called before or
 * after Initialize.
 */
using System;
using System.Threading.Tasks;
using NGettext;
using Veltalix.Forms.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Heading of the customer's pages: initials, full name and e-mail, and optionally the link
    /// that changes user.
    /// </summary>
    public class CustomerHeadingInfo : StackLayout
    {
        private Label Initials { get; }
        private Label FullName { get; }
        private Label Email { get; }
        private Label ChangeUser { get; }
        private Func<Task> ActOnChangeUser { get; set; }

        public CustomerHeadingInfo()
        {
            Spacing = 4;
            HorizontalOptions = LayoutOptions.Center;
            Initials = new Label { FontSize = 24, TextColor = (Color)Application.Current.Resources["tomato"], HorizontalTextAlignment = TextAlignment.Center };
            FullName = new Label { FontSize = 18, TextColor = (Color)Application.Current.Resources["black"], HorizontalTextAlignment = TextAlignment.Center };
            Email = new Label { FontSize = 14, TextColor = (Color)Application.Current.Resources["brownish_grey"], HorizontalTextAlignment = TextAlignment.Center };
            // Hidden until Initialize asks for it. The Italian text stays unless ApplyLocalization
            // runs.
            ChangeUser = new Label { Text = "Cambia utente", Style = (Style)Application.Current.Resources["LinkLabel"], HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            // The command reads ActOnChangeUser at tap time, so a later Configure call replaces
            // the action without rewiring the recognizer.
            ChangeUser.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await HandleChangeUserTapped()) });
            Children.Add(Initials);
            Children.Add(FullName);
            Children.Add(Email);
            Children.Add(ChangeUser);
        }

        public void Initialize(DisplayCustomer customer, bool isEmailVisible, bool isChangeUserVisible)
        {
            // A null customer clears the three labels instead of throwing.
            Initials.Text = customer?.Initials;
            FullName.Text = customer?.FullName;
            Email.Text = customer?.Email;
            Email.IsVisible = isEmailVisible;
            ChangeUser.IsVisible = isChangeUserVisible;
        }

        public void Configure(Func<Task> actOnChangeUser)
        {
            ActOnChangeUser = actOnChangeUser;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            ChangeUser.Text = catalog.GetString("Cambia utente");
        }

        private async Task HandleChangeUserTapped()
        {
            // Before Configure runs, a tap does nothing.
            if (ActOnChangeUser != null)
            {
                await ActOnChangeUser();
            }
        }
    }
}
