/*
 * A snackbar component that differs from SnackbarComponent only in presenting a
 * TalvoTiaErrorSnackbarPresenter.
 */
using Veltalix.Forms;
using TalvoTia.Ux;

namespace TalvoTia.Vue
{
    public class TalvoTiaErrorSnackbarComponent : SnackbarComponent
    {
        protected override VueSharp.Presenter CreatePresenter()
            => new TalvoTiaErrorSnackbarPresenter();
    }
}
