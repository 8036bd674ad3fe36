/*
 * Base for overlay presenters that receive their display text through Initialize.
 */
namespace Veltalix.Forms
{
    public abstract class SnackbarPresenter : OverlayPresenter
    {
        public abstract void Initialize(string text);
    }
}
