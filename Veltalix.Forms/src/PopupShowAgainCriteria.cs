/*
 * Records whether a popup should appear again or is still undetermined.
 */
namespace Veltalix.Forms
{
    public enum PopupShowAgainCriteria
    {
        Undetermined,
        ShowAgain,
        DontShowAgain
    }
}
