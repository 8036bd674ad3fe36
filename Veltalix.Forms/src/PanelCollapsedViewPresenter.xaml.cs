/*
 * Collapsed-panel view whose bindings read a private Context object created in the constructor.
 * Configure stores the click command in that context, Update enables or disables the whole view,
 * and ApplyLocalization fills the label from a gettext catalog.
 */
using Veltalix.Forms.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Veltalix.Forms
{
    public partial class PanelCollapsedViewPresenter : ContentView, CollapsedPanelPresenter
    {
        Context ownContext;

        private Context OwnContext
        {
            get => ownContext;
            set
            {
                if (Equals(ownContext, value)) return;

                ownContext = value;

                OnPropertyChanged();
            }
        }

        public PanelCollapsedViewPresenter()
        {
            InitializeComponent();

            OwnContext = new Context();
            // The context must be created before it is set as the binding source, because
            // Configure writes into this same instance.
            BindingContext = OwnContext;
        }

        public void Configure(Command clickCommand)
        {
            OwnContext.ClickCommand = clickCommand;
        }


        public void Update(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public void ApplyLocalization(NGettext.ICatalog catalog)
        {
            // ToUpper uses the current culture, so the label's casing follows the device locale.
            MyText.Text = catalog.GetString("Mostra").ToUpper();
        }

        internal class Context
        {
            public Command ClickCommand { get; set; }
        }
    }
}
