/*
 * Chooses vertical or horizontal arrangement for popup buttons.
 */
namespace Veltalix.Forms
{
    public enum PopupButtonsOrientation
    {
        Vertical,
        Horizontal
    }
}
