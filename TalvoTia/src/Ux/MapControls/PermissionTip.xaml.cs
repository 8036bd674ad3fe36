/*
 * Shows a rounded panel saying location is unavailable, with a button that runs a settings action
 * the caller supplies through Configure. Present and Dismiss fade the panel in or out over 150 ms
 * and toggle its height and visibility. ApplyLocalization fills both labels from a catalog.
 */
using System;
using Veltalix.Model.Core;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.MapControls
{
	public partial class PermissionTip : Xamarin.Forms.PancakeView.PancakeView, LocalizableElement
	{
		private Action ActOnOpenSettings
		{
			get => actOnOpenSettings;
			set
			{
				// Skips the change notification when the same delegate is assigned again.
				if(Equals(actOnOpenSettings, value)) { return; }
				actOnOpenSettings = value;
				OnPropertyChanged();
			}
		}
		private Action actOnOpenSettings;

		public PermissionTip()
		{
			InitializeComponent();
		}

		public void Configure(Action actOnOpenSettings)
		{
			ActOnOpenSettings = actOnOpenSettings;
		}

		public async void Present()
		{
			Opacity = 0;
			// -1 restores automatic height, undoing the zero height that Dismiss sets.
			HeightRequest = -1;
			IsVisible = true;
			await this.FadeTo(1, 150);
		}

		public async void Dismiss()
		{
			await this.FadeTo(0, 150);
			// Collapsing the height only after the fade finishes means the hidden tip takes no
			// layout space.
			HeightRequest = 0;
			IsVisible = false;
		}

		public void ApplyLocalization(ICatalog catalog)
		{
			MyText.Text = catalog.GetString("Localizzazione non disponibile, cerca per nome negozio o indirizzo");
			MyCtaText.Text = catalog.GetString("Attiva localizzazione");
		}

		private void HandleCloseTapped(object sender, EventArgs e)
		{
			Dismiss();
		}

		private void HandleOpenSettings(object sender, EventArgs e)
		{
			// Does nothing if Configure was never called.
			ActOnOpenSettings?.Invoke();
		}
	}
}
