/*
 * Maps StateSquid State values back to ControlState, the inverse of ControlStateExtension.
 */
namespace Veltalix.Forms.Model
{
    public static class SquidStateExtension
    {
        public static ControlState ToControlState(this Xamarin.Forms.StateSquid.State state)
        {
            // Loading, Success, Empty and Error map one to one. Any other state becomes
            // ControlState.None.
            switch (state)
            {
                case Xamarin.Forms.StateSquid.State.Loading: return ControlState.Loading;
                case Xamarin.Forms.StateSquid.State.Success: return ControlState.Success;
                case Xamarin.Forms.StateSquid.State.Empty: return ControlState.Empty;
                case Xamarin.Forms.StateSquid.State.Error: return ControlState.Error;
                default: return ControlState.None;
            }
        }
    }
}
