/*
 * Chooses whether a popup button renders as a button or tappable label.
 */
namespace Veltalix.Forms
{
    public enum PopupButtonType
    {
        Button,
        TappableLabel
    }
}
