/*
 * Shows one retailer's category, name, address and distance in a rounded panel, and passes taps on
 * to callbacks supplied by its owner. Configure stores the close and directions callbacks and
 * hands the pay callback to PayButton; until it runs, taps do nothing. Initialize fills the
 * labels, or blanks them for a null retailer. Update changes whether PayButton is enabled without
 * reloading the text.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.ViewModel;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Veltalix.Model.Core;
using NGettext;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapRetailerDetailPanel : PancakeView, Presenter, LocalizableElement
    {
        /// <summary>
        /// The setter returns early when the same delegate is assigned again, so a property-change
        /// notification is raised only on a real change; ActOnShowDirections follows the same rule.
        /// </summary>
        private Func<Task> ActOnClose
        {
            get => _actOnClose;
            set
            {
                if (Equals(_actOnClose, value))
                {
                    return;
                }
                _actOnClose = value;
                OnPropertyChanged(nameof(ActOnClose));
            }
        }
        private Func<Task> ActOnShowDirections
        {
            get => _actOnShowDirections;
            set
            {
                if (Equals(_actOnShowDirections, value))
                {
                    return;
                }
                _actOnShowDirections = value;
                OnPropertyChanged(nameof(ActOnShowDirections));
            }
        }
        private Func<Task> _actOnClose;
        private Func<Task> _actOnShowDirections;

		public MapRetailerDetailPanel ()
		{
			InitializeComponent();
        }

        internal void Configure(
            Func<Task> actOnClose,
            Func<Task> actOnShowDirections,
            Func<Task> actOnPay
        ) {
            ActOnClose = actOnClose;
            ActOnShowDirections = actOnShowDirections;
            PayButton.Configure(actOnPay, true);
        }

        /// <summary>
        /// The text is filled before the pay button's enabled state is set.
        /// </summary>
        internal void Initialize(DisplayRetailer retailer, Boolean payButtonIsEnabled) {
            Initialize(retailer);
            Update(payButtonIsEnabled);
        }

        internal void Initialize(DisplayRetailer retailer) {

            if (retailer != null) {

                // A retailer with no category leaves this label null instead of throwing.
                MyCategory.Text = retailer.Category?.UppercaseLocalizedName;
                MyName.Text = retailer.Name;
                MyAddress.Text = retailer.FormattedAddress;
                MyDistance.Text = retailer.FormattedDistance;
            }
            else {

                // The chained assignment empties all four labels so no details from a previous
                // retailer stay visible.
                MyCategory.Text = MyName.Text = MyAddress.Text = MyDistance.Text = String.Empty;
            }
        }

        public void Update (Boolean payButtonIsEnabled) {

            PayButton.IsEnabled = payButtonIsEnabled;
        }

        private async void HandleCloseIconTapped(object sender, EventArgs e) {

            // With no callback configured, a tap is ignored.
            if (ActOnClose != null) {
                await ActOnClose();
            }
        }

        private async void HandleNavigatingTapped(object sender, EventArgs e) {

            if (ActOnShowDirections != null) {
                await ActOnShowDirections();
            }
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // The catalog's translation is upper-cased using the current culture.
            PayButton.ButtonText = catalog.GetString("Paga").ToUpper();
        }
    }
}
