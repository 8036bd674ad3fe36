/*
 * Selects which tip to show: none, navigation, or permissions.
 */
namespace Veltalix.Forms
{
    public enum TipToShow
    {
        None,

        Navigation,

        Permissions
    }
}
