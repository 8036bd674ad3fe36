/*
 * Lets the user key in an amount and turn it into a voucher for the current customer's account,
 * then reports the outcome to whoever pushed this component. Initialize and Configure both read
 * the account's residual amount. Configure also wires a KeypadManager to the presenter's keypad,
 * display and CTA, so the CTA runs HandleCtaPressed only when CanExecuteCta accepts the amount.
 * HandleCtaPressed first checks for an existing voucher and offers to view or delete it; otherwise
 * it posts a new one, and DeleteVoucher removes the old voucher and posts again. Each path ends in
 * ShowVoucher, in an error popup, or in HandleBack, which pops the component and completes
 * CompletionSource with a result or with null.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;
using Xamarin.Forms;
using TalvoTia.ViewModel;
using TalvoTia.Xform;

using Account = TalvoTia.Model.Account;
using Customer = Veltalix.Model.Core.Customer;

namespace TalvoTia.Vue
{
  public class RawVoucherComponent : PushableComponent<RawVoucherState, VoucherGenerationResult?>, Taggable
  {
    VueSharp.Router Router { get; }
    TalvoTiaStore Store { get; }
    VoucherProvider VoucherProvider { get; }
    CatalogProvider CatalogProvider { get; }
    Tagger Tagger { get; }
    PaymentHistoric PaymentHistoric { get; }
    /// <summary>
    /// Rebuilt on every Configure call; its Amount is the value that CanExecuteCta,
    /// HandleCtaPressed and DeleteVoucher all read, so it must exist before the CTA can fire.
    /// </summary>
    KeypadManager KeypadManager { get; set; }
    /// <summary>
    /// Holds the last state handed to Initialize or Configure.
    /// </summary>
    RawVoucherState CurrentState { get; set; }
    /// <summary>
    /// Casts the base Presenter, which CreatePresenter always builds as a RawVoucherPresenter, so
    /// the keypad, display and CTA lookups in Configure find their controls.
    /// </summary>
    RawVoucherPresenter RawVoucherPresenter { get => this.Presenter as RawVoucherPresenter; }

    public RawVoucherComponent(TalvoTiaStore talvoTiaStore, VoucherProvider voucherProvider, VueSharp.Router router, CatalogProvider catalogProvider, Tagger tagger, PaymentHistoric paymentHistoric)
    {
      this.Store = talvoTiaStore;
      this.VoucherProvider = voucherProvider;
      this.Router = router;
      this.CatalogProvider = catalogProvider;
      this.Tagger = tagger;
      PaymentHistoric = paymentHistoric;
    }

    protected override VueSharp.Presenter CreatePresenter()
    {
      return new RawVoucherPresenter();
    }

    protected override Task Initialize(RawVoucherState state)
    {
      this.CurrentState = state;

      // Stays zero when no account is selected, so the presenter starts with a zero residual.
      var residualAmount = default(decimal);

      if (this.Store.TcContextModule.State.CurrentAccount.HasValue)
        residualAmount = this.Store.TcContextModule.State.CurrentAccount.Value.ResidualAmount;

      this.RawVoucherPresenter.Initialize(residualAmount);

      return Task.CompletedTask;
    }

    protected override Task Configure(RawVoucherState state)
    {
      this.CurrentState = state;

      var residualAmount = default(decimal);

      if (this.Store.TcContextModule.State.CurrentAccount.HasValue)
        residualAmount = this.Store.TcContextModule.State.CurrentAccount.Value.ResidualAmount;

      // The keypad, display and CTA come from the presenter; the CTA action is HandleCtaPressed,
      // gated by CanExecuteCta, and the residual amount read above is passed in alongside them.
      this.KeypadManager = new KeypadManager(
        keypadType: KeypadManager.KeypadType.Amount,
        keypad: this.RawVoucherPresenter.Keypad,
        display: this.RawVoucherPresenter.Display,
        cta: this.RawVoucherPresenter.Cta,
        ctaFunction: this.HandleCtaPressed,
        ctaFunctionCondition: this.CanExecuteCta,
        errorPresentationHandler: null,
        residualAmount: residualAmount);

      KeypadManager.Configure();

      return base.Configure(state);
    }

    protected override Task PresentInternal()
    {
      return Task.CompletedTask;
    }

    public override void OnBackTapped()
    {
      this.HandleBack();
    }

    public override void PushedAgain() { }

    /// <summary>
    /// Pops first and then completes with null, so the pushing caller learns that no voucher was
    /// produced; the null-conditional skips completion when no source is set.
    /// </summary>
    private async Task HandleBack()
    {
      await this.Router.PopComponent<RawVoucherComponent>(animated: true);
      this.CompletionSource?.TrySetResult(null);
    }

    private async Task HandleCtaPressed()
    {
      // The tap is tagged before any network call, using the presenter's generate label in lower
      // case as the action detail.
      var model = new TaggingEventDefinition(
        categories: new string[] { "action" },
        gestureType: "tap",
        actionType: "pagamento",
        actionDetail: this.RawVoucherPresenter.GenerateText.ToLower());

      this.Tagger.TagEvent(model: model, component: this);

      // The profile's current utilizer must be a Customer and an account must be selected;
      // otherwise the handler does nothing after tagging.
      var customer = this.Store.State.ProfileState.CurrentUtilizer as Customer;
      var account = this.Store.State.TcContextState.CurrentAccount;

      if (customer != null && account != null)
      {
        // Checks the server for a voucher already tied to this customer and account before
        // creating one.
        var existingVoucherCallResult = await this.VoucherProvider.GetExistingVoucher(customerId: customer.Id, accountId: account.Value.Id);

        // A successful lookup that returns data means a voucher exists; the popup lets the user
        // view it or delete it and create a new one with the current amount.
        if (existingVoucherCallResult.CallStatus == CallStatus.Success && existingVoucherCallResult.Data != null)
        {
          var existingVoucher = existingVoucherCallResult.Data.Value;

          var catalog = await this.CatalogProvider.GetLocalCatalog();

          var popupConfig = new PopupConfiguration()
          {
            Title = catalog.GetString("Voucher già esistente"),
            Text = catalog.GetString("È stato trovato un Voucher esistente.\nPremendo su Visualizza potrai visionare il vecchio Voucher, altrimenti eliminalo per crearne uno nuovo."),
            IsUnclosableTappingOutside = false,
            ButtonsOrientation = PopupButtonsOrientation.Horizontal,
            PopupTaggingInfo = new PopupTaggingInfo
            {
              PageName = string.Empty,
              PageSection = String.Empty
            },
            ButtonsConfigurations = new System.Collections.Generic.List<PopupButtonConfiguration>()
            {
            new PopupButtonConfiguration
            {
              Title = catalog.GetString("Visualizza").ToUpper(),
              Command = new Xamarin.Forms.Command(execute: () =>
              { this.ShowVoucher(customer: customer, voucher: existingVoucher); }),
              Type = PopupButtonType.Button,
              Style = "PrimaryCtaRounded",
            },
            new PopupButtonConfiguration
            {
              Title = catalog.GetString("Elimina"),
              Command = new Xamarin.Forms.Command(execute: () => { this.DeleteVoucher(customer: customer, account: account.Value); }),
              Type = PopupButtonType.Button,
              Style = "TalvoTiaLinkButtonStyle",
            }
            }

          };
          
          await this.Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(input: popupConfig);
          
        }
        else
        {
          // No existing voucher was found (or the lookup failed), so a new voucher is posted for
          // the amount entered on the keypad.
          var voucherCallResult = await this.VoucherProvider.PostVoucher(customerId: customer.Id,
                                                                              accountId: account.Value.Id,
                                                                              amount: this.KeypadManager.Amount);

          switch (voucherCallResult.CallStatus)
          {
            case CallStatus.Success:

              // The new voucher id is recorded in the payment history before the barcode panel is
              // shown.
              this.PaymentHistoric.HandleVoucherCreated(voucherId: voucherCallResult.Data.Id);
              this.ShowVoucher(customer: customer, voucher: voucherCallResult.Data);
              break;

            // The server can still report an existing voucher at post time; this popup offers
            // deletion through DeleteVoucher, or leaving through HandleBack with a null result.
            case CallStatus.VoucherAlreadyExist:

              var catalog = await this.CatalogProvider.GetLocalCatalog();

              var popupConfig = new PopupConfiguration()
              {
                Title = catalog.GetString("Elimina"),
                Text = catalog.GetString("Vuoi eliminare il voucher?"),
                IsUnclosableTappingOutside = false,
                ButtonsOrientation = PopupButtonsOrientation.Horizontal,
                PopupTaggingInfo = new PopupTaggingInfo
                {
                  PageName = string.Empty,
                  PageSection = String.Empty
                },
                ButtonsConfigurations = new System.Collections.Generic.List<PopupButtonConfiguration>()
                {
                new PopupButtonConfiguration
                {
                  Title = catalog.GetString("Elimina").ToUpper(),
                  Command = new Xamarin.Forms.Command(execute: () =>
                  { this.DeleteVoucher(customer: customer, account: account.Value); }),
                  Type = PopupButtonType.Button,
                  Style = "PrimaryCtaRounded",
                },
                new PopupButtonConfiguration
                {
                  Title = catalog.GetString("Non eliminare"),
                  Command = new Xamarin.Forms.Command(execute: () => { this.HandleBack(); }),
                  Type = PopupButtonType.Button,
                  Style = "TalvoTiaLinkButtonStyle",
                }
                }

              };

              await this.Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(input: popupConfig);
              break;

            // Any other status shows the generic creation error, whose close button also ends the
            // flow through HandleBack.
            default:

              await this.ShowCannotCreateVoucher();
              break;
          }
        }
      }
    }

    /// <summary>
    /// Enables the CTA only for an amount in (0, residual]. With a residual of 50: 0 is rejected,
    /// 20 and 50 are accepted, and 50.01 is rejected. With no account selected it is always false.
    /// </summary>
    private bool CanExecuteCta()
    {
      if (!this.Store.TcContextModule.State.CurrentAccount.HasValue)
        return false;

      if (this.KeypadManager.Amount <= 0 || this.KeypadManager.Amount > this.Store.TcContextModule.State.CurrentAccount.Value.ResidualAmount)
        return false;

      return true;
    }

    /// <summary>
    /// Runs as async void because popup commands invoke it. It looks up the current voucher again
    /// instead of reusing the one shown, deletes it, and then posts a new voucher for the keypad
    /// amount. When the lookup succeeds but returns no voucher, the method ends without showing
    /// anything.
    /// </summary>
    private async void DeleteVoucher(Veltalix.Model.Core.Customer customer, TalvoTia.Model.Account account)
    {
      var existingVoucherCallResult = await this.VoucherProvider.GetExistingVoucher(customerId: customer.Id, accountId: account.Id);

      if (existingVoucherCallResult.CallStatus == CallStatus.Success)
      {
        if (existingVoucherCallResult.Data != null)
        {
          var existingVoucher = existingVoucherCallResult.Data.Value;

          var deleteVoucherCallResult = await this.VoucherProvider.DeleteVoucher(customerId: customer.Id, accountId: account.Id, voucherId: existingVoucher.Id);

          // Deletion counts only when the call succeeds and its boolean payload is true; any other
          // outcome shows the delete error.
          if (deleteVoucherCallResult.CallStatus == CallStatus.Success && deleteVoucherCallResult.Data)
          {
            // The deletion is recorded in history before the replacement is posted, so it stays
            // recorded even if the new post fails.
            this.PaymentHistoric.HandleVoucherDeleted(voucherId: existingVoucher.Id);

            var voucherCallResult = await this.VoucherProvider.PostVoucher(customerId: customer.Id, accountId: account.Id, amount: this.KeypadManager.Amount);

            
            if (voucherCallResult.CallStatus == CallStatus.Success )
            {
              this.PaymentHistoric.HandleVoucherCreated(voucherId: voucherCallResult.Data.Id);
              this.ShowVoucher(customer: customer, voucher: voucherCallResult.Data);
            }
              
            else
              await this.ShowCannotCreateVoucher();
          }
          else
            await this.ShowCannotDeleteVoucher();
        }
      }
      else
      {
        await this.ShowCannotDeleteVoucher();
      }
    }

    /// <summary>
    /// Builds the owner name as first name, one space, then last name, and shows the voucher in the
    /// barcode panel. It waits for that panel's result, then pops this component and completes
    /// CompletionSource with the same result.
    /// </summary>
    private async void ShowVoucher(Customer customer, TalvoTia.Model.Voucher voucher)
    {
      string accountUsername = customer.FirstName + " " + customer.LastName;

      var displayVoucher = voucher.ToDisplayVoucher(ownerFullName: accountUsername);

      var result = await this.Router.PresentComponent<TalvoTiaVoucherBarcodePanelComponent, DisplayVoucher, VoucherGenerationResult>(displayVoucher);

      await this.Router.PopComponent<RawVoucherComponent>(animated: true);
      this.CompletionSource.TrySetResult(result);
    }

    /// <summary>
    /// Error popup for a failed lookup or delete; its close button calls HandleBack, which ends the
    /// flow with a null result.
    /// </summary>
    private async System.Threading.Tasks.Task ShowCannotDeleteVoucher()
    {
      var catalog = await this.CatalogProvider.GetLocalCatalog();

      var popupConfig = new PopupConfiguration()
      {
        TopImageName = PopupConfiguration.FailureImageName,
        Title = catalog.GetString("Errore"),
        Text = catalog.GetString("Non è stato possibile eliminare il voucher, prova più tardi"),
        IsUnclosableTappingOutside = false,
        ButtonsOrientation = PopupButtonsOrientation.Horizontal,
        ButtonsConfigurations = new System.Collections.Generic.List<PopupButtonConfiguration>()
        {
        new PopupButtonConfiguration
        {
          Title = catalog.GetString("Chiudi").ToUpper(),
          Command = new Xamarin.Forms.Command(execute: () => { this.HandleBack(); }),
          Type = PopupButtonType.Button,
          Style = "PrimaryCtaRounded",
        }
        }
      };

      await this.Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(input: popupConfig);
    }

    /// <summary>
    /// Error popup for a failed post; like the delete error, its close button returns through
    /// HandleBack with a null result.
    /// </summary>
    private async System.Threading.Tasks.Task ShowCannotCreateVoucher()
    {
      var catalog = await this.CatalogProvider.GetLocalCatalog();

      var popupConfig = new PopupConfiguration()
      {
        TopImageName = PopupConfiguration.FailureImageName,
        Title = catalog.GetString("Errore"),
        Text = catalog.GetString("Non è stato possibile generare il voucher, prova più tardi"),
        IsUnclosableTappingOutside = false,
        ButtonsOrientation = PopupButtonsOrientation.Horizontal,
        ButtonsConfigurations = new System.Collections.Generic.List<PopupButtonConfiguration>()
        {
        new PopupButtonConfiguration
        {
          Title = catalog.GetString("Chiudi").ToUpper(),
          Command = new Xamarin.Forms.Command(execute: () => { this.HandleBack(); }),
          Type = PopupButtonType.Button,
          Style = "PrimaryCtaRounded",
        }
        }
      };

      await this.Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(input: popupConfig);
    }

    #region Tagger

    /// <summary>
    /// Supplies only the page-name tagging variable, with a fixed value; any other variable
    /// definition gets null.
    /// </summary>
    public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
    {
      TagData tagData = null;

      if (taggingVariableDefinition is TaggingPageName)
      {
        tagData = new TaggingVariable<string>(taggingVariableDefinition: taggingVariableDefinition, "generazione ticket");
      }

      return tagData;
    }

    #endregion
  }
}
