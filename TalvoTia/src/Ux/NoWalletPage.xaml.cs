/*
 * Shows a page for a user with no active accounts: it fills its labels from a translation catalog,
 * greets the user by first name, and runs a caller-supplied action when the exit button is
 * clicked. ApplyLocalization and Initialize may run in either order, because each stores its half
 * of the title (the format string or the name) and formats only once the other half is present.
 * Without a prior Configure call the exit button does nothing.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using NGettext;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public partial class NoWalletPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement, OverlayHost
    {
        private string _firstName;
        private string _localizedTitleText;
        private Func<Task> _actOnExit;
        /// <summary>
        /// Guards against re-entry, so clicks that arrive while an exit action is still awaiting
        /// return early.
        /// </summary>
        private bool _isActing;
        
        private Func<Task> ActOnExit
        {
            get => _actOnExit;
            set
            {
                if (Equals(_actOnExit, value))
                {
                    return;
                }

                _actOnExit = value;
                OnPropertyChanged(nameof(ActOnExit));
            }
        }

        private bool IsActing
        {
            get => _isActing;
            set
            {
                if (_isActing == value)
                {
                    return;
                }

                _isActing = value;
                OnPropertyChanged(nameof(IsActing));
            }
        }

        public AbsoluteLayout OverlayContainer => Root;
        public AbsoluteLayout AutoLayout => XAutoLayout;

        public NoWalletPage()
        {
            InitializeComponent();
        }
        
        public void Configure(Func<Task> actOnExit)
        {
            ActOnExit = actOnExit;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // Kept so that Initialize can format the title later, with {0} taking the first name.
            _localizedTitleText = catalog.GetString("Ciao {0},\r\nnon hai conti attivi.");
            
            if (_firstName != null)
            {
                TitleLabel.Text = string.Format(_localizedTitleText, _firstName);
            }
            
            TextLabel.Text = catalog.GetString("Contatta il referente della tua azienda per richiedere Veltalix Shopping.");
            ExitButton.Text = catalog.GetString("Esci").ToUpper();
            HrTitle.Text = catalog.GetString("Sei interessato?");
            
            const string link = "http://vouchers-info.example/";
            
            // The link is concatenated into the message before lookup, so the catalog key contains
            // the full anchor markup.
            HrText.HtmlText = catalog.GetString("<a href="+link+"><b>Clicca qui</b></a> per scoprire come acquistare Veltalix Shopping per i tuoi dipendenti");
        }

        internal void Initialize(string firstName)
        {
            _firstName = firstName;
            
            // The title is left untouched until a localized format exists.
            if (!string.IsNullOrEmpty(_localizedTitleText))
            {
                TitleLabel.Text = string.Format(_localizedTitleText, _firstName);
            }
        }

        private async void HandleExitButtonClicked(object sender, EventArgs e)
        {
            if (IsActing)
            {
                return;
            }
            
            IsActing = true;

            try
            {
                if (ActOnExit != null)
                {
                    await ActOnExit();
                }
            }
            finally
            {
                // Cleared in finally so that an action that throws does not leave every later
                // click ignored, although the exception still escapes this async void handler.
                IsActing = false;
            }
        }
    }
}
