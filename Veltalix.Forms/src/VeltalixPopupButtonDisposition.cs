/*
 * The two named aliases share the values of Normal and Reverse, so they compare equal to them.
 */
namespace Veltalix.Forms
{
    public enum VeltalixPopupButtonDisposition
    {
        Normal,
        Reverse,
        LeftPrimaryRightSecondary = Normal,
        LeftSecondaryRightPrimary = Reverse
    }
}
