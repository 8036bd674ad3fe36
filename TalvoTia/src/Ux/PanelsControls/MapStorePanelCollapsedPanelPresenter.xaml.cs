/*
 * Shows a collapsed-panel view with a localized label, dims its content when disabled, and
 * forwards taps to a command supplied by its owner. The constructor makes a private Context the
 * binding context. Configure stores the tap command in it, and Initialize or Update set enablement
 * before recomputing opacity. Configure must run before any tap, since the tap handler runs the
 * stored command.
 */
using Veltalix.Forms.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;

using TalvoTia.Service;
using VueSharp;
using VuexSharp;
using Veltalix.Model.Core;

namespace TalvoTia.Ux.PanelsControls
{
    public partial class MapStorePanelCollapsedPanelPresenter : PancakeView, CollapsedPanelPresenter, LocalizableElement
    {
        internal class Context
        {
            public Command ClickCommand { get; set; }
        }

        Context ownContext;
        Context OwnContext
        {
            get { return ownContext; }
            set
            {
                // Skips equal assignments, so no redundant PropertyChanged is raised.
                if (Object.Equals(ownContext, value)) return;
                ownContext = value; OnPropertyChanged();
            }
        }

        public MapStorePanelCollapsedPanelPresenter()
        {
            InitializeComponent();

            OwnContext = new Context();
            this.BindingContext = OwnContext;
        }

        #region Presenter
        public void Configure(Command clickCommand)
        {
            OwnContext.ClickCommand = clickCommand;
        }
        #endregion

        #region CollapsedPanelPresenter
        public void Initialize(bool isEnabled)
        {
            base.IsEnabled = isEnabled;

            UpdateUI();
        }


        public void Update(bool isEnabled)
        {
            base.IsEnabled = isEnabled;

            UpdateUI();
        }

        public void UpdateUI()
        {
            // Disabled content fades to 35% opacity; enabled content is fully opaque.
            LayoutContent.Opacity = IsEnabled ? 1.0 : 0.35;
        }
        #endregion

        #region LocalizableElement
        public void ApplyLocalization(NGettext.ICatalog catalog)
        {
            // Uppercases after translation, so catalog entries keep their normal casing.
            MyText.Text = catalog.GetString("Mostra elenco Store").ToUpper();
        }
        #endregion

        #region Events
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Runs the command with a null parameter.
            OwnContext.ClickCommand.Execute(null);
        }
        #endregion
    }
}
