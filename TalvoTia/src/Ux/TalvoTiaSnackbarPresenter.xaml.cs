/*
 * Snackbar view: Initialize puts the given text into its XAML-defined text element, and taps are
 * forwarded to the inherited ActOnTappedOutside callback.
 */
namespace TalvoTia.Ux
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Veltalix.Forms;

    public partial class TalvoTiaSnackbarPresenter : SnackbarPresenter
    {


        public TalvoTiaSnackbarPresenter()
        {
            this.InitializeComponent();
        }

        public override void Initialize(string text)
        {
            this.Text.Text = text;
        }

        protected void HandleTapped(object sender, EventArgs e)
        {
                // With no callback assigned, a tap does nothing.
                if (ActOnTappedOutside != null)
                    ActOnTappedOutside();

        }
    }
}
