/*
 * Runs a three-step PIN change on one keypad screen. Step 0 checks the current PIN against the
 * stored one, step 1 records a new PIN, and step 2 asks for it again before saving it for the
 * current customer. CurrentStep, NewPin and HasError are shared between the keypad callbacks, and
 * Steps holds the presenter content for each step, indexed by CurrentStep. A wrong entry sets
 * HasError; the next CTA press or key tap resumes, which on step 2 means going back to step 1 to
 * enter the new PIN again. A successful save shows a popup whose button leaves the screen, and a
 * forgotten PIN leads to sign-out and a new sign-in.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Service;
using Veltalix.Provider.Core;
using Veltalix.Model;
using NGettext;
using TalvoTia.Provider.Core;
using TalvoTia.Service;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;

namespace TalvoTia.Vue
{
    public class ChangePinComponent : PushableComponent<bool, bool>
    {
        Router Router { get; }
        TalvoTiaStore Store { get; }
        CatalogProvider CatalogProvider { get; }
        PinRetriever PinRetriever { get; set; }
        UtilizerProvider UtilizerProvider { get; }
        SigninFlow SigninFlow { get; }
        KeypadManager KeypadManager { get; set; }
        /// <summary>
        /// Index i holds the content for step i, so Steps[CurrentStep] covers CurrentStep values 0,
        /// 1 and 2.
        /// </summary>
        List<PinChangePresenter.PinChangeContentConfiguration> Steps { get; set; }
        /// <summary>
        /// Set at step 1 and compared at step 2; HandlePinSet saves this value.
        /// </summary>
        string NewPin { get; set; }
        bool HasError { get; set; }
        int CurrentStep { get; set; }

        public ChangePinComponent(Router router, CatalogProvider catalogProvider, PinRetriever pinRetriever, TalvoTiaStore store, UtilizerProvider utilizerProvider, SigninFlow signinFlow)
        {
            Router            = router;
            CatalogProvider   = catalogProvider;
            PinRetriever      = pinRetriever;
            Store             = store;
            UtilizerProvider  = utilizerProvider;
            SigninFlow        = signinFlow;
        }

        public override void OnBackTapped()
        {
            HandleBack();
        }
        
        public override void PushedAgain()
        { }
        
        protected override VueSharp.Presenter CreatePresenter()
            => new PinChangePresenter();

        protected override Task Configure(bool state)
        {
            var presenter = Presenter as PinChangePresenter;
            presenter.Configure(HandlePinForgotten);

            // Same wiring as the e-mail screen: the manager holds the typed PIN and calls back
            // into HandleKeypadCtaPressed, CanExecuteKeypadCta and DidTapOnKey.
            KeypadManager = new KeypadManager(KeypadManager.KeypadType.Pin, presenter.Keypad, presenter.Display, presenter.Cta, HandleKeypadCtaPressed, CanExecuteKeypadCta, DidTapOnKey, 99999m);
            KeypadManager.Configure();
            return base.Configure(state);
        }
        
        protected override Task Initialize(bool state)
        {
            // Each initialization restarts the flow at step 0.
            CurrentStep = 0;
            CreateSteps();
            ResetKeypad();
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        protected void ResetKeypad()
        {
            KeypadManager?.Reset();
            (Presenter as PinChangePresenter).Display.Clean();
        }

        protected async void CreateSteps()
        {
            // The steps are built only after the catalog has loaded, and step 0 is shown once they
            // exist. Because this method is async void, Initialize does not wait for it.
            ICatalog catalog = await CatalogProvider.GetLocalCatalog();

            Steps = new List<PinChangePresenter.PinChangeContentConfiguration>
            {
                new PinChangePresenter.PinChangeContentConfiguration
                {
                    Subtitle = catalog.GetString("Inserisci il tuo PIN attuale"),
                    StepNumber = 0,
                    IsPinForgottenVisible = true,
                    IsErrorLabelVisible = false,
                    CtaTitle = catalog.GetString("Continua").ToUpper()
                },
                new PinChangePresenter.PinChangeContentConfiguration
                {
                    Subtitle = catalog.GetString("Inserisci il nuovo PIN"),
                    StepNumber = 1,
                    IsPinForgottenVisible = false,
                    IsErrorLabelVisible = false,
                    CtaTitle = catalog.GetString("Continua").ToUpper()
                },
                new PinChangePresenter.PinChangeContentConfiguration
                {
                    Subtitle = catalog.GetString("Conferma il nuovo PIN"),
                    StepNumber = 2,
                    IsPinForgottenVisible = false,
                    IsErrorLabelVisible = false,
                    CtaTitle = catalog.GetString("Continua").ToUpper()
                }
            };
            
            (Presenter as PinChangePresenter).UpdateContent(Steps[0]);
        }

        protected void ResumeFromErrorStateIfNeeded()
        {
            if(HasError == false) {
                return;
            }

            // An error at step 0 redisplays step 0. An error at step 2, a mismatch, returns to
            // step 1: for example, new PIN 11111 and confirmation 22222 show the error, and the
            // next press or tap moves back to step 1 for a fresh entry. Step 1 never sets an
            // error.
            if(CurrentStep == 0) {
                (Presenter as PinChangePresenter).UpdateContent(Steps[0]);
                HasError = false;
            }
            else if(CurrentStep == 2) {
                CurrentStep = 1;
                (Presenter as PinChangePresenter).UpdateContent(Steps[CurrentStep]);
                HasError = false;
            }
            
            (Presenter as PinChangePresenter).Cta.Update(CanExecuteKeypadCta());
        }

        protected void ShowNextStep()
        {
            // Called only from steps 0 and 1, so CurrentStep does not pass 2.
            CurrentStep += 1;
            (Presenter as PinChangePresenter).UpdateContent(Steps[CurrentStep]);
            (Presenter as PinChangePresenter).Cta.Update(CanExecuteKeypadCta());
        }
        
        protected async void HandlePinForgotten()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials credentials)
            {
                var customerPin = await UtilizerProvider.GetCustomerPin(credentials.CustomerId);
                // Same recovery as the e-mail screen: the stored PIN goes to the retriever, and
                // only a successful retrieval signs out and restarts sign-in.
                var retrieved = await PinRetriever.RetrievePin(customerPin);
                if (retrieved)
                {
                    await Store.Dispatch(nameof(Signout), false);
                    SigninFlow.HandleSigninFlow(false);
                }
            }
        }

        public async Task HandleKeypadCtaPressed()
        {
            var catalog = await CatalogProvider.GetLocalCatalog();
            // Captured before ResetKeypad clears the keypad.
            var typedPin = KeypadManager.Pin;
            
            ResetKeypad();
            
            var savedPin = await GetCurrentPin();

            // With no stored PIN every press is ignored, on all three steps.
            if ( ! string.IsNullOrEmpty(savedPin))
            {
                if (CurrentStep == 0)
                {
                    if (HasError)
                    {
                        ResumeFromErrorStateIfNeeded();
                        return;
                    }

                    if (typedPin != savedPin)
                    {
                        HasError = true;
                        (Presenter as PinChangePresenter).ShowError(catalog.GetString("Pin errato"));
                        (Presenter as PinChangePresenter).Cta.Update(CanExecuteKeypadCta());
                    }
                    else
                        ShowNextStep();
                }
                else if (CurrentStep == 1)
                {
                    // Any five-character entry is accepted as the new PIN; it is not compared with
                    // the current one.
                    NewPin = typedPin;
                    ShowNextStep();
                }
                else if (CurrentStep == 2)
                {
                    if (HasError)
                    {
                        ResumeFromErrorStateIfNeeded();
                        return;
                    }

                    // Compared with the step 1 value. A match saves the PIN; a mismatch sets the
                    // error, and the next press or tap returns to step 1.
                    if (NewPin != typedPin)
                    {
                        HasError = true;
                        (Presenter as PinChangePresenter).ShowError(catalog.GetString("I PIN devono corrispondere, riprova."));
                        (Presenter as PinChangePresenter).Cta.Update(CanExecuteKeypadCta());
                    }
                    else
                        HandlePinSet();
                }
            }
        }
        
        public void DidTapOnKey(string key)
        {
            ResumeFromErrorStateIfNeeded();
        }
        
        /// <summary>
        /// The CTA stays enabled while an error is showing; otherwise it needs exactly five
        /// characters, for example "12345".
        /// </summary>
        public bool CanExecuteKeypadCta()
        {
            if (HasError)
                return true;
            
            var pin = KeypadManager.Pin;
            return pin != null && pin.Length == 5;
        }

        private async void HandlePinSet()
        {
            ICatalog catalog = await CatalogProvider.GetLocalCatalog();

            if (Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials credentials)
            {
                // The PIN is saved before the popup is shown; the popup button only navigates
                // back.
                await UtilizerProvider.SetCustomerPin(credentials.CustomerId, NewPin);
                
                var popupConfiguration = new PopupConfiguration
                {
                    TopImageName = PopupConfiguration.SuccessImageName,
                    Title = catalog.GetString("Procedura completata"),
                    ButtonsConfigurations = new List<PopupButtonConfiguration>
                    {
                        new PopupButtonConfiguration
                        {
                            Title = catalog.GetString("Torna alle impostazioni").ToUpper(),
                            Style = "PrimaryCtaRounded",
                            Command = new Xamarin.Forms.Command(() =>
                            {
                                // Pops this screen and completes the result with true, the same
                                // path the back button takes.
                                HandleBack();
                            })
                        }
                    }
                };

                await Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(popupConfiguration);
            }
        }

        private async Task HandleBack()
        {
            await Router.PopComponent<ChangePinComponent>(true);
            CompletionSource.TrySetResult(true);
        }
        
        private async Task<string> GetCurrentPin()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials credentials)
            {
                var currentCustomerId = credentials.CustomerId;
                // Returns null when there are no credentials, which makes HandleKeypadCtaPressed
                // ignore the press.
                return await UtilizerProvider.GetCustomerPin(currentCustomerId);
            }

            return null;
        }
    }
}
