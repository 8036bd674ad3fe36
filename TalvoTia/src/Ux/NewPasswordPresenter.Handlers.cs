/*
 * Copies each edit of the new-password and confirmation entries into Store, so Store always holds
 * the latest typed values.
 */
using NGettext;
using Xamarin.Forms;
using Veltalix.Forms;

namespace TalvoTia.Ux
{
    public partial class NewPasswordPresenter : PushablePresenter, Veltalix.Model.Core.LocalizableElement, Veltalix.Forms.Model.Core.OverlayHost
    {
        /// <summary>
        /// The interpolated string has no placeholders, so the name is always the fixed text
        /// password.
        /// </summary>
        public string TabName { get => $"password"; }
        public override void InitializePresenter()
        {
            InitializeComponent();
        }

        private void NewPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so Store also holds partial input.
            Store.NewPassword = e.NewTextValue;
        }
        private void ConfirmedNewPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            Store.NewPasswordConfirmed = e.NewTextValue;
        }
    }
}
