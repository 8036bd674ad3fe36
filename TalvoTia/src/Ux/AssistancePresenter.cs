/*
 * Support screen that shows a phone number and an email address and hands taps on its three
 * contact options to callbacks supplied by the caller. Configure stores the three actions and
 * fills the two labels. Each tap handler invokes its matching action, if one is set.
 * ApplyLocalization sets the visible titles from a translation catalog. OverlayContainer throws,
 * so this page cannot host overlays.
 */
using System;

using NGettext;

using Xamarin.Forms;

using Veltalix.Forms;
using Veltalix.Forms.Model.Core;

using Veltalix.Model.Core;
using Xamarin.Forms.Xaml;
namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssistancePresenter : PushablePresenter, LocalizableElement, OverlayHost
    {
        #region Properties
        Action ActOnSendRequestTapped
        {
            get => actOnSendRequestTapped;
            set
            {
                // Assigning the same delegate again returns early, so PropertyChanged fires only
                // on a real change.
                if (Equals(actOnSendRequestTapped, value)) { return; }
                actOnSendRequestTapped = value; OnPropertyChanged();
            }
        }
        Action actOnSendRequestTapped;
        Action ActOnEmailTapped
        {
            get => actOnEmailTapped;
            set
            {
                if (Equals(actOnEmailTapped, value)) { return; }
                actOnEmailTapped = value; OnPropertyChanged();
            }
        }
        Action actOnEmailTapped;
        Action ActOnPhoneTapped
        {
            get => actOnPhoneTapped;
            set
            {
                if (Equals(actOnPhoneTapped, value)) { return; }
                actOnPhoneTapped = value; OnPropertyChanged();
            }
        }
        Action actOnPhoneTapped;

        /// <summary>
        /// Any read of this property throws NotSupportedException, so code using the OverlayHost
        /// interface must not ask this page for a container.
        /// </summary>
        public AbsoluteLayout OverlayContainer => throw new System.NotSupportedException();


        #endregion Properties

        public AssistancePresenter()
        {
            InitializeComponent();
            // The binding context is the page itself, so bindings in its XAML resolve against its
            // own members.
            BindingContext = this;
        }

        private void HandleSendRequestTapped(object sender, EventArgs e)
        {
            // The null-conditional call makes a tap before Configure, or with a null action, do
            // nothing.
            ActOnSendRequestTapped?.Invoke();
        }

        private void HandleEmailTapped(object sender, EventArgs e)
        {
            ActOnEmailTapped?.Invoke();
        }

        private void HandlePhoneTapped(object sender, EventArgs e)
        {
            ActOnPhoneTapped?.Invoke();
        }


        public void ApplyLocalization(ICatalog catalog)
        {
            // The Italian texts serve as catalog keys; NGettext returns the key itself when no
            // translation exists.
            NavBar.Title = catalog.GetString("Assistenza");
            TitleLabel.Text = catalog.GetString("Siamo qui per aiutarti");
            SubtitleLabel.Text = catalog.GetString("Scegli una modalità di contatto tra quelle a disposizione");
            PhoneNumberTitle.Text = catalog.GetString("Numero di telefono");
            EmailTitle.Text = catalog.GetString("Indirizzo e-mail");
            SendRequestTitle.Text = catalog.GetString("Inviaci una richiesta di assistenza");
            SendRequestSubitle.Text = catalog.GetString("Compila il form online, siamo pronti a fornirti supporto.");
            FillFormTitle.Text = catalog.GetString("Compila il form");
        }

        /// <summary>
        /// A later call replaces all three actions and overwrites both labels.
        /// </summary>
        public void Configure(string phoneNumber, string email, Action actOnSendRequestTapped, Action actOnEmailTapped, Action actOnPhoneTapped)
        {
            ActOnSendRequestTapped = actOnSendRequestTapped;
            ActOnEmailTapped = actOnEmailTapped;
            ActOnPhoneTapped = actOnPhoneTapped;
            PhoneNumber.Text = phoneNumber;
            Email.Text = email;
        }
    }
}
