/*
 * A panel that fades in and out over 150 ms, collapsing its height while hidden; tapping close
 * dismisses it, and its text comes from a translation catalog.
 */
using System;
using NGettext;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Veltalix.Forms;
using Veltalix.Model.Core;

namespace TalvoTia.Ux.MapControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationTip : PancakeView, LocalizableElement
    {
        public NavigationTip()
        {
            InitializeComponent();
        }

        public async void Present()
        {
            // Starting transparent makes the fade begin from nothing rather than flashing fully
            // visible.
            Opacity = 0;
            // -1 restores automatic height after Dismiss set it to 0.
            HeightRequest = -1;
            IsVisible = true;

            await this.FadeTo(1, 150);
        }

        public async void Dismiss()
        {
            await this.FadeTo(0, 150);
            // Collapsing only after the fade finishes keeps the panel visible during the
            // animation.
            HeightRequest = 0;
            IsVisible = false;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // The source-language sentence serves as the catalog lookup key.
            MyText.Text = catalog.GetString("Naviga sulla mappa e esplora le strutture e gli esercizi convenzionati");
        }

        private void HandleCloseTapped(object sender, EventArgs e) => Dismiss();
    }
}
