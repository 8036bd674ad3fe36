/*
 * Shows a voucher barcode in a non-draggable panel. When the user cancels or goes home, it checks
 * for an existing voucher before closing. The component receives a DisplayVoucher, fills the
 * presenter from it, and completes with a VoucherGenerationResult telling the caller whether to
 * return home and reload transactions. If a voucher exists, a confirmation popup offers to delete
 * it. A successful delete records the deletion in PaymentHistoric and dismisses, and a failed one
 * shows an error popup whose button dismisses. If no voucher is found, the store refreshes the
 * account and balance and the panel closes directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Core = Veltalix.Model.Core;

namespace TalvoTia.Vue
{
    /// <summary>
    /// In every dismiss path shown here, MustReloadTransactions is true and only MustBackToHome
    /// varies.
    /// </summary>
    public readonly struct VoucherGenerationResult
    {
        public bool MustBackToHome { get; }
        public bool MustReloadTransactions { get; }

        public VoucherGenerationResult(bool mustBackToHome, bool mustReloadTransactions)
        {
            MustBackToHome = mustBackToHome;
            MustReloadTransactions = mustReloadTransactions;
        }
    }

    public class TalvoTiaVoucherBarcodePanelComponent : PanelContentComponent<DisplayVoucher, VoucherGenerationResult>, Taggable
    {
        /// <summary>
        /// Set in Initialize. Until then GetTagData returns null for every variable.
        /// </summary>
        private DisplayVoucher Voucher { get; set; }

        private VoucherProvider VoucherProvider { get; }
        private CatalogProvider CatalogProvider { get; }
        private TalvoTiaStore TalvoTiaStore { get; }
        private VueSharp.Router Router { get; }
        private Tagger Tagger { get; }
        private PaymentHistoric PaymentHistoric { get; }

        private Ux.VoucherBarcodePanelContent PanelPresenter => Presenter as Ux.VoucherBarcodePanelContent;

        public TalvoTiaVoucherBarcodePanelComponent(VoucherProvider voucherProvider, CatalogProvider catalogProvider, TalvoTiaStore talvoTiaStore, VueSharp.Router router, Tagger tagger, PaymentHistoric paymentHistoric)
        {
            VoucherProvider = voucherProvider;
            CatalogProvider = catalogProvider;
            TalvoTiaStore = talvoTiaStore;
            Router = router;
            Tagger = tagger;
            PaymentHistoric = paymentHistoric;
        }

        protected override VueSharp.Presenter CreatePanelContentPresenter()
        {
            return new Ux.VoucherBarcodePanelContent();
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        protected override Task Configure(DisplayVoucher state)
        {
            PanelPresenter?.Configure(HandleCancel, HandleBackToHome);

            return base.Configure(state);
        }

        protected override Task Initialize(DisplayVoucher state)
        {
            Voucher = state;
            PanelPresenter?.Initialize(Voucher.Code, Voucher.FormattedCode, Voucher.OwnerFullName, Voucher.FormattedAmount);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The panel can never be dragged from any point.
        /// </summary>
        protected override bool IsDraggableHitRegion(Point hitPoint)
        {
            return false;
        }

        protected override PanelConfiguration CreatePanelConfiguration()
        {
            return new PanelConfiguration(null, null, false, false, null, null, null, false, true, true, 0.9, 250);
        }

        protected override Task OnBackdropTapped()
        {
            return Task.CompletedTask;
        }

        protected override View CreateBackdrop()
        {
            return new AbsoluteLayout()
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("#323232"),
                Opacity = 0.8
            };
        }

        private async Task HandleCancel()
        {
            // The tracking label is the presenter's cancel button text in lower case, so it
            // follows whatever text the presenter shows.
            var tagEventDefinition = new TaggingEventDefinition(new []{ "action" }, "tap", "pagamento_codice", PanelPresenter.CancelText.ToLower());

            Tagger.TagEvent(tagEventDefinition, this);

            await CheckVoucherAndClosePanel(false);
        }

        private async Task HandleBackToHome()
        {
            var tagEventDefinition = new TaggingEventDefinition(new []{ "action" }, "tap", "pagamento_codice", PanelPresenter.GoHomeButtonText.ToLower());

            Tagger.TagEvent(tagEventDefinition, this);

            await CheckVoucherAndClosePanel(true);
        }

        /// <summary>
        /// The go-home path passes true and the cancel path passes false, and this flag is carried
        /// unchanged into the VoucherGenerationResult.
        /// </summary>
        private async Task CheckVoucherAndClosePanel(bool mustBackToHome)
        {
            var currentUtilizer = TalvoTiaStore.State.ProfileState.CurrentUtilizer as Core.Customer;

            var currentAccount = TalvoTiaStore.State.TcContextState.CurrentAccount;

            // Only a successful call with non-null data counts as an existing voucher. A failed
            // call takes the else branch and closes the panel as if no voucher existed.
            var existingVoucherCallResult = await VoucherProvider.GetExistingVoucher(currentUtilizer.Id, currentAccount.Value.Id);

            if (existingVoucherCallResult.CallStatus == CallStatus.Success && existingVoucherCallResult.Data != null)
            {
                var catalog = await CatalogProvider.GetLocalCatalog();

                // The cancel button runs an empty command, so no dismiss is called and the barcode
                // panel stays open.
                var deleteVoucherPopup = new PopupConfiguration()
                {
                    Title = catalog.GetString("Voucher"),
                    Text = catalog.GetString("Vuoi eliminare il Voucher?"),
                    IsUnclosableTappingOutside = false,
                    ButtonsOrientation = PopupButtonsOrientation.Horizontal,
                    ButtonsConfigurations = new List<PopupButtonConfiguration>
                    {
                        new PopupButtonConfiguration
                        {
                            Title = catalog.GetString("Annulla").ToUpper(),
                            Command = new Xamarin.Forms.Command(() => { }),
                            Type = PopupButtonType.Button,
                            Style = "SecondaryCtaRounded"
                        },
                        new PopupButtonConfiguration
                        {
                            Title = catalog.GetString("Elimina").ToUpper(),
                            Command = new Xamarin.Forms.Command(() => { DeleteVoucher(currentUtilizer, currentAccount.Value, existingVoucherCallResult.Data.Value, mustBackToHome); }),
                            Type = PopupButtonType.Button,
                            Style = "PrimaryCtaRounded"
                        }
                    }
                };

                await Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(deleteVoucherPopup);
            }
            else
            {
                // Account and balance are refreshed before dismissing, and the home notification
                // to PaymentHistoric follows only after the panel is hidden.
                await TalvoTiaStore.Dispatch("UpdateCurrentAccount");
                await TalvoTiaStore.Dispatch("UpdateBalanceInfoUI");
                await Dismiss(mustBackToHome, true);

                PaymentHistoric.HandleHomePresented();
            }
        }

        /// <summary>
        /// The panel is hidden on the main thread first, and only then is the caller's awaited
        /// result completed. TrySetResult makes a second dismiss harmless instead of throwing.
        /// </summary>
        private async Task Dismiss(bool mustBackToHome, bool mustReloadTransactions)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await HidePanel();
            });

            var result = new VoucherGenerationResult(mustBackToHome, mustReloadTransactions);

            CompletionSource?.TrySetResult(result);
        }

        private async void DeleteVoucher(Core.Customer customer, Account account, Voucher existingVoucher, bool mustBackToHome)
        {
            // The store is refreshed whatever the delete outcome. Success needs both a successful
            // call status and a true result.
            var deleteResult = await VoucherProvider.DeleteVoucher(customer.Id, account.Id, existingVoucher.Id);

            await TalvoTiaStore.Dispatch("UpdateCurrentAccount");
            await TalvoTiaStore.Dispatch("UpdateBalanceInfoUI");

            if (deleteResult.CallStatus == CallStatus.Success && deleteResult.Data)
            {
                PaymentHistoric.HandleVoucherDeleted(existingVoucher.Id);

                await Dismiss(mustBackToHome, true);
            }
            else
            {
                await ShowCannotDeleteVoucher(mustBackToHome);
            }
        }

        private async Task ShowCannotDeleteVoucher(bool mustBackToHome)
        {
            var catalog = await CatalogProvider.GetLocalCatalog();

            var cannotDeletePopup = new PopupConfiguration()
            {
                TopImageName = PopupConfiguration.FailureImageName,
                Title = catalog.GetString("Errore"),
                Text = catalog.GetString("Non è stato possibile eliminare il voucher, prova più tardi"),
                IsUnclosableTappingOutside = false,
                ButtonsOrientation = PopupButtonsOrientation.Vertical,
                ButtonsConfigurations = new List<PopupButtonConfiguration>
                {
                    new PopupButtonConfiguration
                    {
                        Title = catalog.GetString("Chiudi").ToUpper(),
                        Command = new Xamarin.Forms.Command(() => { Dismiss(mustBackToHome, true); }),
                        Type = PopupButtonType.Button,
                        Style = "PrimaryCtaRounded"
                    }
                }
            };

            await Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(cannotDeletePopup);
        }

        /// <summary>
        /// Answers only after a voucher has been set. The page name is fixed, the value is the
        /// amount as text, the type is the runtime type name of the DisplayVoucher, and any other
        /// definition yields null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;

            if (Voucher != null)
            {
                if (taggingVariableDefinition is TaggingPageName)
                {
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, "generazione ticket>successo");
                }
                else if (taggingVariableDefinition is TaggingPaymentVoucherValue)
                {
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, Voucher.Amount.ToString());
                }
                else if (taggingVariableDefinition is TaggingPaymentVoucherType)
                {
                    tagData = new TaggingVariable<string>(taggingVariableDefinition, Voucher.GetType().ToString());
                }
            }

            return tagData;
        }
    }
}
