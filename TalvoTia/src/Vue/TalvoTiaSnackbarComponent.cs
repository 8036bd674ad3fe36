/*
 * A snackbar component that differs from SnackbarComponent only in presenting a
 * TalvoTiaSnackbarPresenter.
 */
using Veltalix.Forms;
using TalvoTia.Ux;

namespace TalvoTia.Vue
{
    public class TalvoTiaSnackbarComponent : SnackbarComponent
    {
        protected override VueSharp.Presenter CreatePresenter()
            => new TalvoTiaSnackbarPresenter();
    }
}
