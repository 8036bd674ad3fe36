/*
 * Two values placing a banner image on the left or right, with Left as the default zero value.
 */
namespace Veltalix.Forms.Model
{
    public enum BannerImagePosition
    {
        Left,

        Right
    }
}
