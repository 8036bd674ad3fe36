/*
 * Lays out four labels bound by path to the row's binding context, plus a tap recognizer whose
 * command and parameter come from the same context, so each item carries its own tap behaviour.
 * The colour keys must exist in the application's resources when the row is built, since the
 * resource indexer throws on a missing key.
 */
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Row of the account selector, bound to a DisplayAccountSelectorItem: name, campaign,
    /// expiration and balance; a tap runs the item's TapCommand with the item itself.
    /// </summary>
    public class ChangeAccountCell : StackLayout
    {
        public ChangeAccountCell()
        {
            Padding = new Thickness(30, 15);
            Spacing = 2;

            var name = new Label { FontSize = 16, TextColor = (Color)Application.Current.Resources["black"] };
            name.SetBinding(Label.TextProperty, "Name");
            var campaign = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["tomato"] };
            campaign.SetBinding(Label.TextProperty, "CampaignName");
            // When HasCampaign is false the label is hidden and takes no space in the stack.
            campaign.SetBinding(IsVisibleProperty, "HasCampaign");
            var expiration = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["brownish_grey"] };
            expiration.SetBinding(Label.TextProperty, "FormattedExpirationMessage");
            var amount = new Label { FontSize = 16, TextColor = (Color)Application.Current.Resources["black"] };
            amount.SetBinding(Label.TextProperty, "FormattedAmount");

            Children.Add(name);
            Children.Add(campaign);
            Children.Add(expiration);
            Children.Add(amount);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // The path "." binds the parameter to the binding context itself, so the command
            // receives the whole item rather than one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            GestureRecognizers.Add(tap);
        }
    }
}
