/*
 * Shows a paged list of transactions for the store's current account, together with a balance box
 * and an account switcher. LoadData fetches one page through TransactionProvider, and
 * TryAndLoadPage turns it into cell view models, appends it and tags a page-search event.
 * LoadFirstPage clears the paging state before requesting page zero. The paging state
 * (LastLoadedPage, LAST_PAGE_INDEX, IsLoadingNewPage, Transactions) is shared by these methods and
 * cleared by Reset and Dispose. PresentInternal, Reload and an account switch decide when to
 * reload by comparing LastAccount with the store's current account, and every presenter update is
 * posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using NGettext;
using TalvoTia.Extension;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.Ux.HomePageControls;
using TalvoTia.ViewModel;
using TalvoTia.Xform;
using Veltalix.Provider.Core;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Vue
{
    public partial class TransactionsComponent : TabComponent<bool>, Taggable
    {
        /// <summary>
        /// Tagging variable definitions sent with each loaded page: one carries the page's amounts
        /// and the other its dates.
        /// </summary>
        public class TransactionsTaggingTotalAmountDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingTransactionListTotalAmount";
        }
        public class TransactionsTaggingListDateDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingTransactionListDate";
        }

        /// <summary>
        /// Router is typed as Router here; TalvoTiaRouter below is the same instance viewed through
        /// a cast and is null if the router is another type.
        /// </summary>
        private Router Router { get; }
        private TalvoTiaStore Store { get; }
        private CatalogProvider CatalogProvider { get; }
        private TransactionProvider TransactionProvider { get; }
        private EntityTranslator EntityTranslator { get; }
        private Iconography Iconography { get; }
        private LocaleProvider LocaleProvider { get; }
        private Tagger Tagger { get; }
        /// <summary>
        /// Every transaction loaded since the last Reset, appended page by page. Each page is
        /// sorted newest first on its own, not merged with earlier pages.
        /// </summary>
        private List<Transaction> Transactions { get; set; }

        /// <summary>
        /// Null when the presenter is not a TransactionsPresenter, so every call through it uses ?.
        /// and then does nothing.
        /// </summary>
        private TransactionsPresenter OwnLayout => Presenter as TransactionsPresenter;

        /// <summary>
        /// Set while TryAndLoadPage runs, so HandleLoadNewPage ignores further requests until the
        /// current page has been handled.
        /// </summary>
        private bool IsLoadingNewPage { get; set; }

        /// <summary>
        /// Set by Reload when it defers a reload. The next PresentInternal consumes and clears it.
        /// </summary>
        private bool MustReloadTransactions {get; set;}

        /// <summary>
        /// Snapshot of the account at the last load or switch. Its Id detects an account switch and
        /// its ResidualAmount detects a balance change.
        /// </summary>
        private Account? LastAccount {get; set;}

        int PAGE_SIZE = 10;
        /// <summary>
        /// -1 means nothing is loaded yet, so the next request (LastLoadedPage + 1) is for page 0.
        /// </summary>
        int LastLoadedPage { get; set; } = -1;
        /// <summary>
        /// int.MaxValue means the end is not yet known. LoadData sets it to a page's index when
        /// that page returns fewer than PAGE_SIZE items. With 23 transactions, pages 0 and 1 return
        /// 10 each and page 2 returns 3, so this becomes 2 and HandleLoadNewPage then stops.
        /// </summary>
        int LAST_PAGE_INDEX = int.MaxValue;

        TalvoTiaTabBarComponent TabBarComponent { get; }
        TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        public TransactionsComponent(TalvoTiaStore store,
            CatalogProvider catalogProvider,
            TransactionProvider transactionProvider,
            EntityTranslator entityTranslator,
            Router router,
            Iconography iconography,
            LocaleProvider localeProvider,
            Tagger tagger,
            TalvoTiaTabBarComponent tabBarComponent)
        {
            TabBarComponent = tabBarComponent;
            Store = store;
            CatalogProvider = catalogProvider;
            TransactionProvider = transactionProvider;
            EntityTranslator = entityTranslator;
            Router = router;
            Iconography = iconography;
            LocaleProvider = localeProvider;
            Tagger = tagger;

            Transactions = new List<Transaction>();
        }

        /// <summary>
        /// Hands the presenter its callbacks for account change, next-page requests and retry after
        /// a load error.
        /// </summary>
        protected override Task Configure(bool state)
        {
            OwnLayout?.Configure(HandleChangeAccount, HandleLoadNewPage, HandleRetry);
            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter() => new TransactionsPresenter();

        /// <summary>
        /// The account name falls back to empty when there is no current account.
        /// ActuateAccount(false) only resets paging on an account switch and does not load; loading
        /// is left to PresentInternal.
        /// </summary>
        protected override Task Initialize(bool state)
        {
            var accountName = Store.TcContextModule.State.CurrentAccount.HasValue ? Store.TcContextModule.State.CurrentAccount.Value.Name : string.Empty;
            OwnLayout?.Initialize(accountName);

            ActuateAccount(false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The background task refreshes the account and balance without delaying presentation. The
        /// awaited part below does the first load, or a reload that Reload deferred.
        /// </summary>
        protected override async Task PresentInternal()
        {
            _ = Task.Run(async () =>
            {
                var isResidualAmountChanged = false;

                // Returning from the online service browser with MustUpdateTransaction set always
                // refreshes the account and balance UI. The flag is then cleared so later
                // presentations skip this branch.
                if(Store.TcContextModule.State.ComesFromOnlineServiceBrowserUri is {} flag && flag.MustUpdateTransaction){
                    await Store.Dispatch("UpdateCurrentAccount");
                    isResidualAmountChanged = IsResidualAmountChanged();
                    await Store.Dispatch("UpdateBalanceInfoUI");
                    Store.Commit("SetComesFromOnlineServiceBrowserUri", flag.WithMustUpdateTransaction(false));
                }
                else if (LastLoadedPage >= 0)
                {
                    // A list is already loaded here: the account is refreshed, and the balance UI
                    // is redrawn only if the residual amount differs from LastAccount's.
                    await Store.Dispatch("UpdateCurrentAccount");
                    isResidualAmountChanged = IsResidualAmountChanged();

                    if (isResidualAmountChanged)
                    {
                        await Store.Dispatch("UpdateBalanceInfoUI");
                    }
                }

                // The list is reloaded for a balance change only when one was loaded and the
                // awaited path below is not already reloading for MustReloadTransactions. This
                // runs on the main thread because LoadFirstPage updates the presenter.
                if (isResidualAmountChanged && LastLoadedPage >= 0 && !MustReloadTransactions)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await LoadFirstPage();
                        LastAccount = Store.TcContextModule.State.CurrentAccount;
                    });
                }
            });

            if (LastLoadedPage < 0 || MustReloadTransactions)
            {
                await LoadFirstPage();
                MustReloadTransactions = false;
                LastAccount = Store.TcContextModule.State.CurrentAccount;
            }
        }

        public override void Dispose()
        {
            // Paging state goes back to "nothing loaded" before base disposal.
            LastLoadedPage = -1;
            LAST_PAGE_INDEX = int.MaxValue;
            Transactions = new List<Transaction>();
            base.Dispose();
        }

        public void UpdateBalanceInfo()
        {
            ActuateBalanceInfoFromState();
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions. It loads immediately
        /// only when this tab is current, a list exists and nextTime is false. Otherwise it sets
        /// MustReloadTransactions, which the next PresentInternal consumes.
        /// </summary>
        public async void Reload(bool nextTime = false)
        {
            if (TalvoTiaRouter.CurrentTcTabComponent is TransactionsComponent && LastLoadedPage >= 0 && !nextTime)
            {
                await LoadFirstPage();
            }
            else
            {
                MustReloadTransactions = true;
            }
        }

        private async Task LoadFirstPage()
        {
            // After Reset, HandleLoadNewPage's guard passes and it requests page 0. The shimmers
            // are destroyed afterwards whether or not the load succeeded.
            Reset();
            await HandleLoadNewPage();
            OwnLayout?.DestroyShimmers();
        }

        private void Reset()
        {
            LastLoadedPage = -1;
            LAST_PAGE_INDEX = int.MaxValue;
            Transactions = new List<Transaction>();
            // IsLoadingNewPage is not touched here.
            OwnLayout?.Reset();
        }

        private async void HandleRetry()
        {
            // LastLoadedPage changes only on a successful load, so this requests the page after
            // the last success.
            await TryAndLoadPage(LastLoadedPage + 1);
        }

        private async Task TryAndLoadPage(int page)
        {
            IsLoadingNewPage = true;

            // Categories are read before the await, so the view models use the categories current
            // when the load started.
            var categories = Store.State.TcContextState.Categories;
            var list = await LoadData(page);

            // Null means there is no customer or current account, or the call failed. LoadData has
            // already shown any error footer.
            if (list == null)
            {
                IsLoadingNewPage = false;
                return;
            }

            // The cells are localized with the device's two-letter language name.
            var transactionsViewModels = list.ToDisplayTransactionCells(categories, EntityTranslator, Iconography, await LocaleProvider.GetTwoLetterIsoLanguageName());
            Transactions.AddRange(list);

            var tagDataList = new List<TransactionsTagData>();
            var pageSearchNameList = new List<string>();

            // An empty page is tagged as zero results with empty value lists. Otherwise each
            // transaction contributes one amount string and one short-date string ("d" format,
            // current culture).
            if (list.Count == 0){
                pageSearchNameList.Add("page_search_zero_results");
                tagDataList.Add(new TransactionsTagData { Value = new List<string>(), Definition = new TransactionsTaggingTotalAmountDefinition() });
                tagDataList.Add(new TransactionsTagData { Value = new List<string>(), Definition = new TransactionsTaggingListDateDefinition() });
            }
            else{
                pageSearchNameList.Add("page_search");
                tagDataList.Add(new TransactionsTagData { Value = list.Select(t => t.Amount.ToString()).ToList(), Definition = new TransactionsTaggingTotalAmountDefinition() });
                tagDataList.Add(new TransactionsTagData { Value = list.Select(t => t.Timestamp.ToString("d")).ToList(), Definition = new TransactionsTaggingListDateDefinition() });
            }

            var catalog = await CatalogProvider.GetLocalCatalog();
            // The action label is looked up in the local catalog, so it follows the app's
            // language.
            var tagging = new TaggingEventDefinition(pageSearchNameList, "update", "transizioni", catalog.GetString("refresh transactions"));
            Tagger.TagEvent(tagging, this, null, tagDataList);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                OwnLayout?.AddTransactionsVMs(transactionsViewModels);

                // True only for the page whose short result set LoadData recorded as the last one.
                if (LastLoadedPage == LAST_PAGE_INDEX)
                {
                    OwnLayout?.ShowEndOfResultsFooter();
                }
            });

            // Cleared once the UI update is queued, not once it has run.
            IsLoadingNewPage = false;
        }

        private async Task HandleLoadNewPage()
        {
            // Nothing is requested while a page is in flight or after the last page has been
            // reached.
            if(IsLoadingNewPage || LastLoadedPage == LAST_PAGE_INDEX){
                return;
            }

            await TryAndLoadPage(LastLoadedPage + 1);
        }

        private async Task<List<Transaction>> LoadData(int pageNumber)
        {
            // Both a TalvoTiaCustomer user and a current account are required; otherwise the
            // method returns null without touching the UI.
            if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer customer &&
                Store.TcContextModule.State.CurrentAccount is {} account)
            {
                // The inline list loader and footer reset are used only for pages after page 0.
                if(pageNumber > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OwnLayout?.HideLoadErrorFooter();
                        OwnLayout?.ShowListLoader();
                    });
                }

                var result = await TransactionProvider.GetTransactions(customer.Id, account.Id, PAGE_SIZE, pageNumber);

                if (result.CallStatus == CallStatus.NoError)
                {
                    var transactions = result.Data;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OwnLayout?.HideListLoader();
                    });

                    // LastLoadedPage advances only here, on success, so a failed page is requested
                    // again by HandleRetry.
                    LastLoadedPage = pageNumber;

                    // A page with exactly PAGE_SIZE items does not mark the end. With 20
                    // transactions, page 2 comes back empty and becomes the last page, tagged as
                    // zero results.
                    if (transactions.Count() < PAGE_SIZE)
                    {
                        LAST_PAGE_INDEX = LastLoadedPage;
                    }

                    // Sorting applies within this page only.
                    return transactions.OrderByDescending(o => o.Timestamp).ToList();
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OwnLayout?.HideListLoader();
                    OwnLayout?.ShowLoadErrorFooter();
                });
            }

            return null;
        }

        private void ActuateBalanceInfoFromState()
        {
            // hasMorePlans needs an initialized accounts array with more than one entry.
            var hasMorePlans = !Store.TcContextModule.State.Accounts.IsDefault && Store.TcContextModule.State.Accounts.Count() > 1;
            var hasCampaign = false;
            string currentAccountCampaignName = null;
            var currentAccountName = "";
            var currentAccountAmount = 0m;
            var currentAccountExpiration = DateTime.MinValue;
            var newState = ControlState.Default;

            // With no current account the box shows amount 0, an empty name, no campaign and
            // DateTime.MinValue as expiration.
            if (Store.TcContextModule.State.CurrentAccount is {} account)
            {
                hasCampaign = account.HasCampaign;
                currentAccountCampaignName = account.HasCampaign ? account.CampaignName : null;
                currentAccountName = account.Name;
                currentAccountExpiration = account.ExpirationDate;
                currentAccountAmount = account.ResidualAmount;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                OwnLayout?.Update(currentAccountAmount, currentAccountName, hasCampaign, currentAccountCampaignName, currentAccountExpiration, hasMorePlans, AccountBalanceBox.Type.Transactions);
                // ControlState.Default also clears the Loading state set during an account switch.
                OwnLayout?.UpdateBalanceState(newState);
            });
        }

        private bool IsResidualAmountChanged()
        {
            // False when either account is missing. Only ResidualAmount is compared, not Id.
            return LastAccount is Account lastAccount && Store.TcContextModule.State.CurrentAccount is Account currentAccount && lastAccount.ResidualAmount != currentAccount.ResidualAmount;
        }

        /// <summary>
        /// The balance box is always refreshed. Paging changes only when the current account's Id
        /// differs from LastAccount's; without a LastAccount nothing is reset. The current account
        /// is then recorded as LastAccount.
        /// </summary>
        private void ActuateAccount(bool wasPresenter)
        {
            ActuateBalanceInfoFromState();

            if (Store.TcContextModule.State.CurrentAccount is {} currentAccount)
            {
                if (LastAccount is {} lastAccount)
                {
                    if (currentAccount.Id != lastAccount.Id)
                    {
                        // From Initialize, paging is only cleared, for PresentInternal to reload.
                        // After a switch, page zero is reloaded on the main thread.
                        if (!wasPresenter)
                        {
                            Reset();
                            LastLoadedPage = -1;
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await LoadFirstPage();
                            });
                        }
                    }
                }

                LastAccount = currentAccount;
            }
        }

        private async Task HandleChangeAccount()
        {
            // A null result means the selector panel was dismissed without a choice.
            var selectedAccount = await Router.PresentComponent<TalvoTiaAccountSelectorPanelComponent, bool, DisplayAccount>(true);

            if (selectedAccount != null)
            {
                void DismissBalanceBoxAsPresenter() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OwnLayout?.UpdateBalanceState(ControlState.Loading);
                        OwnLayout?.Update(ControlState.Loading);
                    });

                void DismissBalanceBoxAsDestroyed() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OwnLayout?.UpdateBalanceState(ControlState.Default);
                        OwnLayout?.Update(ControlState.Default);
                    });

                if (!Store.TcContextModule.State.Accounts.IsDefault)
                {
                    // The chosen account is matched by Id in the store. If no account matches, or
                    // the array is uninitialized, nothing happens.
                    var account = Store.TcContextModule.State.Accounts.Where(account => account.Id == selectedAccount.Id).Cast<Account?>().FirstOrDefault();

                    if (account is { } val)
                    {
                        // The switch runs without being awaited, so HandleChangeAccount returns
                        // before it completes.
                        _ = Task.Run(async () =>
                        {
                            DismissBalanceBoxAsPresenter();

                            var previousAccount = Store.TcContextModule.State.CurrentAccount;
                            var accountChanged = false;

                            // accountChanged becomes true only after storing and setting the
                            // account and reloading categories all succeed.
                            try
                            {
                                await Store.Dispatch("StoreCurrentAccount", val);
                                Store.Commit("SetAccount", val);

                                await Store.Dispatch("LoadCategories");
                                accountChanged = true;

                                // The center tab button is enabled only while the account's
                                // expiration date has not passed.
                                var tabBarCenterButtonIsEnabled = Store.TcContextModule.State.CurrentAccount is Account currentAccount && currentAccount.ExpirationDate >= DateTime.Now;

                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    if (tabBarCenterButtonIsEnabled)
                                    {
                                        TabBarComponent.EnableCenterButton();
                                    }
                                    else
                                    {
                                        TabBarComponent.DisableCenterButton();
                                    }
                                });
                            }
                            catch (Exception)
                            {
                                // Any failure shows a localized snackbar and restores the
                                // previously current account, if there was one.
                                accountChanged = false;

                                var snackbarConfig = new SnackbarConfiguration((await CatalogProvider.GetLocalCatalog()).GetString("Cambio account non riuscito"));
                                _ = Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfig);

                                if(previousAccount is {} lastAccount){
                                    await Store.Dispatch("StoreCurrentAccount", lastAccount);
                                    Store.Commit("SetAccount", lastAccount);
                                }
                            }

                            // On success, ActuateAccount(true) sees the new Id against LastAccount
                            // and reloads page zero. On failure, the balance box leaves the
                            // Loading state.
                            if (accountChanged)
                            {
                                ActuateAccount(true);
                            }
                            else
                            {
                                DismissBalanceBoxAsDestroyed();
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only TaggingPageName definitions get a value, the page name "transazioni"; other
        /// definitions get null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;

            if(taggingVariableDefinition is TaggingPageName)
            {
                tagData = new TaggingVariable<string>(taggingVariableDefinition, "transazioni");
            }

            return tagData;
        }
    }
}
