/*
 * Turns deep links into in-app navigation once the user is logged in. A link is reduced to one
 * key, the last path segment or else the host. ResolveInternal then switches tabs, pops to a tab's
 * root or pushes full-screen pages for the known keys, and unknown keys do nothing. Links that
 * arrive while logged out are kept in a single static slot and replayed later by the parameterless
 * Resolve. IsResolved repeats the same key checks to report whether a link is recognized, not
 * whether navigation finished.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Vue;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Service
{
    public class TalvoTiaDeeplinker : Deeplinker
    {
        VueSharp.Router Router { get; }
        TalvoTiaStore Store { get; }
        TalvoTiaTabBarComponent TabBarComponent { get; }
        ComponentFactory ComponentFactory { get; }
        /// <summary>
        /// Assumes the router passed in is a TalvoTiaRouter; otherwise this cast yields null.
        /// </summary>
        TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;
        public TalvoTiaDeeplinker(VueSharp.Router router, TalvoTiaStore store, TalvoTiaTabBarComponent tabBarComponent, ComponentFactory componentFactory)
        {
            Router = router;
            Store = store;
            TabBarComponent = tabBarComponent;
            ComponentFactory = componentFactory;
        }

        /// <summary>
        /// Being static, the one pending link is shared by every instance and lasts as long as the
        /// process.
        /// </summary>
        static DeepLink? LatestLinkReceived { get; set; } = null;
        /// <summary>
        /// Replays the stored link, if any, and forgets it (a link still waiting for login is
        /// queued again). The tab bar opens its first tab after a pause, so the link is followed
        /// once a tab is showing. Returns false when nothing has been queued.
        /// </summary>
        public bool Resolve()
        {

            if (LatestLinkReceived.HasValue)
            {
                var deepLink = LatestLinkReceived.Value;
                LatestLinkReceived = null;
                // The callback runs every 100 ms, and returning true keeps the timer going. It
                // therefore polls until a tab component exists, then resolves once and stops.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    if (TalvoTiaRouter.CurrentTcTabComponent == null) return true;
                    ResolveInternal(deepLink);
                    return false;
                });
                // Computed right away from the current login status and link key, before the timed
                // navigation has run.
                return IsResolved(deepLink);
            }
            return false;
        }

        public bool Resolve(DeepLink deepLink)
        {

            // ResolveInternal is not awaited: it runs up to its first await, then IsResolved
            // reports on the link while navigation carries on.
            ResolveInternal(deepLink);
            return IsResolved(deepLink);
        }

        /// <summary>
        /// Overwrites any earlier pending link.
        /// </summary>
        public static void Enqueue(DeepLink deepLink)
        {
            LatestLinkReceived = deepLink;
        }

        async Task ResolveInternal(DeepLink deepLink)
        {
            // Awaited before the login check, so the router's preparation finishes before anything
            // is decided.
            await Router.MakeRoomForDeeplinker();
            var loginStatus = Store.ProfileModule.State.LoginStatus;
            // Logged in means a non-empty status that contains "logged in" after lowering its
            // case; anything else queues the link.
            if (!string.IsNullOrEmpty(loginStatus) && loginStatus.ToLower().Contains("logged in"))
            {
                //logged in
                var firstPath = deepLink.CombinedPath != null && deepLink.CombinedPath.Count() > 0 ? deepLink.CombinedPath.Last() : deepLink.Host;
                if (!string.IsNullOrEmpty(firstPath))
                {
                    switch (firstPath)
                    {
                        case "payment":
                            // Waits for the full-screen voucher page to return; a null result
                            // leaves tabs and transactions untouched.
                            var voucherGenerationResult = await Router.PushFullScreenComponent<RawVoucherComponent, RawVoucherState, VoucherGenerationResult?>(default(RawVoucherState));
                            if (voucherGenerationResult.HasValue)
                            {
                                // Switching to Home reloads transactions with true. When Home is
                                // already showing, or no return to Home is asked for, the reload
                                // is dispatched without the flag.
                                if (voucherGenerationResult.Value.MustBackToHome && TalvoTiaRouter.CurrentTcTabComponent is HomeComponent == false)
                                {
                                    TabBarComponent.SelectTab("Home");
                                    await Store.Dispatch("ReloadTransactionsList", true);
                                }
                                else
                                {
                                    await Store.Dispatch("ReloadTransactionsList");
                                }
                            }
                            break;
                        case "storedetail":
                            // Without an id query parameter nothing happens, and IsResolved also
                            // reports false for this link.
                            if (deepLink.QueryParams != null && deepLink.QueryParams.Count > 0 && deepLink.QueryParams.ContainsKey("id"))
                            {
                                var retailerId = deepLink.QueryParams["id"];
                                var displayRetailer = new DisplayRetailer()
                                {
                                    Id = retailerId
                                };
                                // Off the Store tab, the retailer travels in the tab's page
                                // configuration; on it, the store component from the factory
                                // selects the retailer directly.
                                if (TalvoTiaRouter.CurrentTcTabComponent is StoreComponent == false)
                                {
                                    var storeComponentPageConfiguration = new TalvoTiaRetailerPageConfiguration(displayRetailer, false, false);
                                    TabBarComponent.SelectTab("Store", storeComponentPageConfiguration);
                                }
                                else
                                {
                                    ComponentFactory.CreateComponent<StoreComponent>().SelectRetailer(displayRetailer, true);
                                }
                            }
                            break;
                        case "storelist":
                            if (TalvoTiaRouter.CurrentTcTabComponent is StoreComponent == false)
                            {
                                // The two flags are the reverse of those used for onlinestorelist,
                                // matching CloseOnlineServices versus OpenOnlineServices when the
                                // Store tab is already shown.
                                var storeComponentPageConfiguration = new TalvoTiaRetailerPageConfiguration(null, false, true);
                                TabBarComponent.SelectTab("Store", storeComponentPageConfiguration);
                            }
                            else
                            {
                                ComponentFactory.CreateComponent<StoreComponent>().CloseOnlineServices();
                            }
                            break;
                        case "onlinestorelist":
                            if (TalvoTiaRouter.CurrentTcTabComponent is StoreComponent == false)
                            {
                                var storeComponentPageConfiguration = new TalvoTiaRetailerPageConfiguration(null, true, false);
                                TabBarComponent.SelectTab("Store", storeComponentPageConfiguration);
                            }
                            else
                            {
                                ComponentFactory.CreateComponent<StoreComponent>().OpenOnlineServices();
                            }
                            break;
                        case "transactions":
                            if (TalvoTiaRouter.CurrentTcTabComponent is TransactionsComponent)
                            {
                                await Router.PopToComponent<TransactionsComponent>();
                            }
                            // This is a separate check, not an else, so it reads the tab after any
                            // pop above has finished.
                            if (TalvoTiaRouter.CurrentTcTabComponent is TransactionsComponent == false)
                            {
                                TabBarComponent.SelectTab("Transactions");
                            }
                            break;
                        case "notifications":
                            // On Home, the stack is popped back before the notifications page is
                            // pushed; elsewhere, Home is selected with a HomeState built with
                            // true.
                            if (TalvoTiaRouter.CurrentTcTabComponent is HomeComponent)
                            {
                                await Router.PopToComponent<HomeComponent>();
                                await Router.PushFullScreenComponent<NotificationsComponent, bool, bool>(true);
                            }
                            else
                            {
                                var homeState = new HomeState(true);
                                TabBarComponent.SelectTab("Home", homeState);

                            }
                            break;
                        case "profile":
                            if (TalvoTiaRouter.CurrentTcTabComponent is ProfileComponent)
                            {
                                await Router.PopToComponent<ProfileComponent>();
                            }
                            if (TalvoTiaRouter.CurrentTcTabComponent is ProfileComponent == false)
                            {
                                TabBarComponent.SelectTab("Profile");
                            }
                            break;
                    }
                }

            }
            else
            {
                //not logged in
                Enqueue(deepLink);
            }
        }




        /// <summary>
        /// Must list the same keys as the switch in ResolveInternal, since a key handled there but
        /// missing here is reported unresolved. The logged-out check means a link that gets queued
        /// always reports false.
        /// </summary>
        bool IsResolved(DeepLink deepLink)
        {
            var isResolved = false;
            var loginStatus = Store.ProfileModule.State.LoginStatus;
            if (!string.IsNullOrEmpty(loginStatus) && loginStatus.ToLower().Contains("logged in"))
            {
                //logged in
                var firstPath = deepLink.CombinedPath != null && deepLink.CombinedPath.Count() > 0 ? deepLink.CombinedPath.Last() : deepLink.Host;
                if (!string.IsNullOrEmpty(firstPath))
                {
                    switch (firstPath)
                    {
                        case "payment":
                        case "storelist":
                        case "onlinestorelist":
                        case "transactions":
                        case "notifications":
                        case "profile":
                            isResolved = true;
                            break;
                        case "storedetail":
                            isResolved = deepLink.QueryParams != null && deepLink.QueryParams.Count > 0 && deepLink.QueryParams.ContainsKey("id");
                            break;
                    }
                }
            }
            return isResolved;
        }
    }
}
