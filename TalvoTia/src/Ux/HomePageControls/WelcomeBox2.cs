/*
 * Overrides two view factories from GenericStateControl, returning a gray BoxView 70 units high
 * for the loading state and a green one for the success state.
 */
using Veltalix.Forms;
using Xamarin.Forms;

namespace TalvoTia.Ux.HomePageControls
{
    public class WelcomeBox2 : GenericStateControl
    {
        protected override View CreateLoadingStateView()
        {
            return new BoxView
            {
                Color = Color.Gray,
                HeightRequest = 70
            };
        }

        protected override View CreateSuccessStateView()
        {
            // Same 70-unit height as the loading view, so both states request equal space.
            return new BoxView
            {
                Color = Color.Green,
                HeightRequest = 70
            };
        }
    }
}
