/*
 * Shows a selected account's details in a stack layout whose binding context is a private Context
 * object. Initialize fills the labels and sets the state, and Update later changes only the state.
 */
using NGettext;
using PropertyChanged;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.PanelsControls
{
	public partial class AccountSelectedPanelControl : StackLayout, Veltalix.Model.Core.LocalizableElement
	{

		Context OwnContext {
			get;
			set;
		}

		public AccountSelectedPanelControl ()
		{
			InitializeComponent ();

			// The context starts in the Loading state until Initialize or Update sets another one.
			OwnContext = new Context ();
			BindingContext = OwnContext;
		}

		/// <summary>
		/// Setters raise change notifications, so bound views see each CurrentState change.
		/// </summary>
		[AddINotifyPropertyChangedInterface]
		internal class Context
		{
			public State CurrentState {
				get;
				set;
			}

			public bool IsLoading {
				get;
				set;
			}

			public Command DisposeCommand {
				get;
				set;
			}

			public Context ()
			{
				CurrentState = State.Loading;
				IsLoading = true;
			}
		}

		public void Initialize (string accountName, bool hasCampaign, string campaignName, string expiration, string formattedAmount, State state)
		{
			SelectedAccountName.Text = accountName;
			// When hasCampaign is false the campaign label is hidden, but its text is still
			// assigned.
			SelectedAccountCampaignName.IsVisible = hasCampaign;
			SelectedAccountCampaignName.Text = campaignName;
			SelectedAccountExpirationDate.Text = expiration;
			SelectedAccountAmount.Text = formattedAmount;

			OwnContext.CurrentState = state;
		}

		public void Update (State state)
		{
			OwnContext.CurrentState = state;
		}

		public void ApplyLocalization (ICatalog catalog)
		{
			
		}
	}
}
