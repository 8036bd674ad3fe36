/*
 * Names the left or right side of a two-part control.
 */
namespace Veltalix.Forms
{
    public enum Segment {  Left, Right }
}
