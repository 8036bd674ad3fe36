/*
 * Code-behind for a view where the user enters a voucher amount with a keypad and a generate
 * button. One of the two Initialize overloads fills the header labels and the spendable amount.
 * ApplyLocalization then sets the translated texts. Its message includes the stored user account,
 * so Initialize must run first for that account to appear.
 */
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Yummy = Xamarin.Forms.PancakeView.PancakeView;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RawVoucherPresenter : PushablePresenter, LocalizableElement, OverlayHost
    {
        string currentUserAccount;
        private string CurrentUserAccount
        {
            get { return currentUserAccount; }
            set
            {
                // Ordinal comparison means an unchanged value, including null replaced by null,
                // returns early and raises no property change notification.
                if (string.Equals(currentUserAccount, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                currentUserAccount = value;
                OnPropertyChanged();

            }
        }

        public TalvoTiaKeypad Keypad => KeypadPresenter;
        public TalvoTiaKeypadDisplay Display => DisplayPresenter;
        public TalvoTiaKeypadCta Cta => CtaPresenter;
        public string GenerateText => CtaPresenter.ButtonText;

        public string GenraText => CtaPresenter.ButtonText;

        /// <summary>
        /// Returning this means overlays are placed directly inside the presenter's own layout.
        /// </summary>
        public AbsoluteLayout OverlayContainer { get => this; }

        public RawVoucherPresenter()
        {
            InitializeComponent();
            // The back view binds to the presenter itself, so its bindings resolve against this
            // class's properties.
            BackView.BindingContext = this;
        }

        public void Initialize(string category, string name, string address, decimal remainingAmount, string userAccount, bool isAddressVisible = true)
        {
            this.CurrentUserAccount = userAccount;
            CategoryLabel.Text = category;
            TitleLabel.Text = name;
            CanSpentAmount.Text = $"{remainingAmount.withThousandSeparatorFormatted()}€";
            // The address appears only when requested and non-empty; its text is left unchanged
            // when hidden.
            AddressLabel.IsVisible = isAddressVisible && !string.IsNullOrEmpty(address);
            if (isAddressVisible)
            {
                AddressLabel.Text = address;
            }
        }

        public void Initialize(decimal remainingAmount)
        {
            // This amount-only form hides category, title and address, and no code in this class
            // makes the first two visible again.
            CategoryLabel.IsVisible = TitleLabel.IsVisible = AddressLabel.IsVisible = false;
            CanSpentAmount.Text = $"{remainingAmount.withThousandSeparatorFormatted()}€";
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            CanSpentLabel.Text = catalog.GetString("Puoi ancora spendere");
            CtaPresenter.ButtonText = catalog.GetString("Genera").ToUpper();
            // The {0} placeholder takes the account value held at call time.
            RawVoucherMessage.HtmlText = catalog.GetString("<b>Definisci l'importo</b> del voucher <b>{0}</b> che vuoi utilizzare", CurrentUserAccount);
        }
    }
}
