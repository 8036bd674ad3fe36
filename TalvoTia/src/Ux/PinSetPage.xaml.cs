/*
 * Code-behind for a XAML page with a PIN keypad, display and confirm button, which it exposes as
 * properties for outside code; it fills the page texts from a translation catalog and hands a
 * customer to the embedded customer-info view.
 */
using System;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinSetPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement
    {
        public PinKeypad Keypad => PinKeypad;

        public PinKeypadDisplay Display => PinDisplay;

        public VeltalixKeypadCta Cta => PinCTAButton;

        public Xamarin.Forms.AbsoluteLayout AutoLayout => XAutoLayout;

        public PinSetPage()
        {
            // Builds the XAML tree; the exposed properties return these named elements, so they
            // are null until this has run.
            InitializeComponent();
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            SetPinTitle.Text = catalog.GetString("Imposta il tuo Pin");
            SetPinText.Text = catalog.GetString("Veltalix utilizza il PIN per permetterti di accedere più facilmente all’app");
            // Upper-cased after lookup, so the catalog is searched with the unchanged key.
            PinCTAButton.ButtonText = catalog.GetString("Conferma").ToUpper();
            CustomerInfo.ApplyLocalization(catalog);
        }
        
        public void Initialize(DisplayCustomer customer)
        {
            CustomerInfo.Initialize(customer, true, false);
        }
    }
}
