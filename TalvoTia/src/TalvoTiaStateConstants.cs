using Xamarin.Forms.StateSquid;

namespace TalvoTia
{
    /// <summary>
    /// The StateSquid states that the app's views show for each of their named conditions.
    /// </summary>
    public static class TalvoTiaStateConstants
    {
        public static class AccountSelectorPanelState
        {
            /// <summary>
            /// The account list, shown by the views' "Success" state view.
            /// </summary>
            public static State List => State.Success;
        }
    }
}
