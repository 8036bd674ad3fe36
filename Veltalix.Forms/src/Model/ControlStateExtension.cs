/*
 * Maps ControlState values onto the matching StateSquid State, the inverse of SquidStateExtension.
 */
namespace Veltalix.Forms.Model
{
    public static class ControlStateExtension
    {
        public static Xamarin.Forms.StateSquid.State ToSquidState(this ControlState controlState)
        {
            // Loading, Success, Empty and Error map one to one. Any other value falls back to
            // State.None.
            switch (controlState)
            {
                case ControlState.Loading: return Xamarin.Forms.StateSquid.State.Loading;
                case ControlState.Success: return Xamarin.Forms.StateSquid.State.Success;
                case ControlState.Empty: return Xamarin.Forms.StateSquid.State.Empty;
                case ControlState.Error: return Xamarin.Forms.StateSquid.State.Error;
                default: return Xamarin.Forms.StateSquid.State.None;
            }
        }
    }
}
