/*
 * Shows the given message in a snackbar view built from compiled XAML and passes taps on to a
 * callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TalvoTiaErrorSnackbarPresenter
	{
		public TalvoTiaErrorSnackbarPresenter()
		{
			InitializeComponent();
		}

		public override void Initialize(string text)
		{
			Text.Text = text;
		}

		protected void HandleTapped(object sender, EventArgs e)
        {
            // The null-conditional call ignores a tap when no callback has been assigned.
            ActOnTappedOutside?.Invoke();
        }
	}
}
