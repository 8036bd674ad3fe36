/*
 * Shows a voucher as a barcode with its formatted code, holder name and amount, and forwards the
 * cancel and go-home actions to callbacks the host supplies. The host calls Configure to store
 * both callbacks and wire the go-home button, then Initialize to fill in the voucher data.
 * ApplyLocalization sets the static texts from a translation catalog.
 */
namespace TalvoTia.Ux {
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.PancakeView;
    using Xamarin.Forms.Xaml;
    
    
    public partial class VoucherBarcodePanelContent : global::Xamarin.Forms.PancakeView.PancakeView, VueSharp.Presenter, Veltalix.Model.Core.LocalizableElement {
        /// <summary>
        /// Stays null until Configure sets it; the tap handler then does nothing.
        /// </summary>
        private System.Func<System.Threading.Tasks.Task> actOnCancel;

        private System.Func<System.Threading.Tasks.Task> actOnBackToHome;

        private System.Func<System.Threading.Tasks.Task> ActOnCancel {
            get {
                return this.actOnCancel;
            }
            set {
                // When object.Equals finds the same delegate, no property-change notification is
                // raised.
                if (object.Equals(this.ActOnCancel, value)) {
                    return;
                }
                this.actOnCancel = value;
                this.OnPropertyChanged("ActOnCancel");
            }
        }

        private System.Func<System.Threading.Tasks.Task> ActOnBackToHome {
            get {
                return this.actOnBackToHome;
            }
            set {
                if (object.Equals(this.ActOnBackToHome, value)) {
                    return;
                }
                this.actOnBackToHome = value;
                this.OnPropertyChanged("ActOnBackToHome");
            }
        }
        
        /// <summary>
        /// Reads the label directly, so it returns the localized text only after ApplyLocalization
        /// has run.
        /// </summary>
        public string CancelText {
            get {
                return this.CancelCta.Text;
            }
        }

        public string GoHomeButtonText {
            get {
                return this.GoHomeButton.ButtonText;
            }
        }

        public VoucherBarcodePanelContent() {
            this.InitializeComponent();
        }
        
        public void Configure(System.Func<System.Threading.Tasks.Task> actOnCancel, System.Func<System.Threading.Tasks.Task> actOnBackToHome) {
            this.ActOnCancel = actOnCancel;
            this.ActOnBackToHome = actOnBackToHome;
            // The callbacks are stored first, so the wired handler finds them as soon as the
            // button is usable.
            this.GoHomeButton.Configure(this.HandleGoHomeButtonClicked, true);
        }

        public void Initialize(string code, string formattedCode, string ownerFullname, string formattedAmount) {
            // A null or empty code skips encoding and leaves the barcode text empty; a non-empty
            // code is replaced by the result of Code128's Encode.
            var barcodeCode = !string.IsNullOrEmpty(code) ? (new Code128()).Encode(code) : string.Empty;
            this.Barcode.Text = barcodeCode;
            this.ExtendedCode.Text = formattedCode;
            this.OwnerValue.Text = ownerFullname;
            this.Amount.Text = formattedAmount;
        }
        
        public void ApplyLocalization(NGettext.ICatalog catalog) {
            this.Title.Text = catalog.GetString("Ticket Compliments");
            this.CancelCta.Text = catalog.GetString("Annulla");
            this.HowToUseText.Text = catalog.GetString("Mostra il codice a barre in cassa oppure detta il codice all’esercente.");
            // The parameterless ToUpper uses the current culture's casing rules.
            this.OwnerLabel.Text = catalog.GetString("Titolare").ToUpper();
            this.LifetimeInfoText.Text = catalog.GetString("Il voucher ha una durata temporale, se non utilizzato verrà automaticamente annullato.");
            this.GoHomeButton.ButtonText = catalog.GetString("Torna alla home").ToUpper();
        }
        
        /// <summary>
        /// Declared async void because it is an event handler, so the caller cannot await it or
        /// catch its exceptions.
        /// </summary>
        private async void HandleCancelCtaTapped(object sender, EventArgs e) {
            if (ActOnCancel != null) {
                await ActOnCancel.Invoke();
            }
        }

        /// <summary>
        /// Returns a Task so GoHomeButton can await the host's callback.
        /// </summary>
        private async Task HandleGoHomeButtonClicked() {
            if (ActOnBackToHome != null) {
                await ActOnBackToHome.Invoke();
            }
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            var barcode = this.Barcode;
        }
    }
}
