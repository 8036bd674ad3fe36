/*
 * Runs the app's resume handling. For a logged-in user whose root component is mounted, it
 * refreshes the local customer, re-binds location permissions, clears the locator cache and asks
 * for a new location without prompting. It then lets the router dispatch its resume and clears the
 * "came from system settings" flag. An expired token signs the user out and restarts sign-in;
 * other exceptions are swallowed.
 */
using System;
using TalvoTia.Extension;
using TalvoTia.Store;
using TalvoTia.Vue;
using VueSharp;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;

namespace TalvoTia.Service
{
    public class ForegroundService
	{
        TalvoTiaStore Store { get; }
        SigninFlow SigninFlow { get; }
        Router Router { get; }
        TalvoTiaTabBarComponent TabBarComponent { get; }
        CustomerLocator CustomerLocator { get; }
        /// <summary>
        /// The cast gives null if Router is not a TalvoTiaRouter. The container registers
        /// TalvoTiaRouter as Router.
        /// </summary>
        TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        public ForegroundService
            (TalvoTiaStore store,
            Router router,
            TalvoTiaTabBarComponent tabBarComponent,
            SigninFlow signinFlow,
            CustomerLocator customerLocator)
        {
            Store = store;
            Router = router;
            TabBarComponent = tabBarComponent;
            SigninFlow = signinFlow;
            CustomerLocator = customerLocator;
        }

        // Invoked when the application resumes
        public async void OnResume()
        {
            try
            {
                var hasLogin = Store.ProfileModule.State.LoginStatus;

                // Login status is text matched by substring, ignoring case. For example, "User
                // Logged In" passes, while null or empty text skips the refresh.
                if (!String.IsNullOrEmpty(hasLogin) && hasLogin.ToLower().Contains("logged in"))
                {
                    if (TalvoTiaRouter.IsRootComponentMounted() == true)
                    {
                        await Store.Dispatch(nameof(UpdateLocalCustomer));
                        await Extension.TalvoTiaPermissionsExtensions.BindPermissions(Store);
                        // The cache is cleared first, so the location request that follows gets a
                        // fresh fix instead of a cached one.
                        this.CustomerLocator.InvalidateCache();
                        this.CustomerLocator.GetUserLocationDontAskPermissions();
                    }
                }

                if (this.Router != null)
                {
                    await this.Router.DispatchResume();
                }

                // Runs only when no exception was thrown before it.
                Store.Commit(nameof(SetComesFromSystemSettings), false);
            }
            catch (TokenExpiredException)
            {
                await this.Store.Dispatch(nameof(Signout), false);
                this.SigninFlow.HandleSigninFlow(false);
            }
            catch (Exception ee)
            {
                //Unhandled exception on foreground service resuming :| 
            }
        }
	}
}
