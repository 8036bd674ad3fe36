/*
 * A keypad call-to-action view from compiled XAML, enabled or disabled through Update, with a
 * button label taken from a translation catalog and upper-cased.
 */
using System;
using Xamarin.Forms.Xaml;
using Veltalix.Forms;
using NGettext;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalvoTiaKeypadCta : KeypadCtaPresenter
    {
        public TalvoTiaKeypadCta()
        {
            this.InitializeComponent();
        }

        public override void Update(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
        }

        public override void ApplyLocalization(ICatalog catalog)
        {
            // ToUpper uses the current culture's casing rules, so the label is shown in capitals
            // whatever case the catalog returns.
            ButtonText = catalog.GetString("Genera").ToUpper();
        }
    }
}
