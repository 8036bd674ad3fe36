/*
 * States an activity passes through, from idle through searching to completion or error.
 */
namespace Veltalix.Forms
{
    public enum ActivityState
    {
        Idle,
        Searching,
        AreaSearchInitiated,
        Error,
        Completed
    }
}
