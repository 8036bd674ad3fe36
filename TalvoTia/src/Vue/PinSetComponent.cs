/*
 * Lets the signed-in customer choose a five-digit PIN on a keypad and saves it under the current
 * customer id, completing with true once it is saved. Configure builds the KeypadManager that
 * links the page's keypad, display and button to HandleSet and CanExecuteKeypadCta. Initialize
 * resets the manager each time the page is shown.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;

namespace TalvoTia.Vue
{
    public class PinSetComponent : MainPageComponent<bool, bool>, Taggable
    {
        public PinSetComponent(TalvoTiaStore store, UtilizerProvider utilizerProvider)
        {
            Store = store;
            UtilizerProvider = utilizerProvider;
        }

        private TalvoTiaStore Store { get; }

        private UtilizerProvider UtilizerProvider { get; }

        private KeypadManager KeypadManager { get; set; }

        private PinSetPage PinSetPage => Presenter as PinSetPage;

        protected override Task Configure(bool state)
        {
            KeypadManager = new KeypadManager(KeypadManager.KeypadType.Pin, PinSetPage.Keypad, PinSetPage.Display, PinSetPage.Cta, HandleSet, CanExecuteKeypadCta);

            KeypadManager.Configure();

            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter()
        {
            return new PinSetPage();
        }

        protected override Task Initialize(bool state)
        {
            var customer = (Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?)?.ToDisplayCustomer();
            PinSetPage.Initialize(customer);
            // The null-conditional call tolerates Initialize running before Configure has created
            // the manager.
            KeypadManager?.Reset();

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        public bool CanExecuteKeypadCta()
        {
            var pin = KeypadManager.Pin;
            // The confirm button is enabled only for exactly five characters; a missing PIN counts
            // as incomplete.
            return pin != null && pin.Length == 5;
        }

        private async Task HandleSet()
        {
            var currentCustomerCredentials = this.Store.State.ProfileState.CurrentCustomerCredentials;
            // Without stored credentials nothing is saved and the component stays open without a
            // result.
            if (currentCustomerCredentials != null)
            {
                var pin = KeypadManager.Pin;
                var customerId = currentCustomerCredentials.Value.CustomerId;

                await UtilizerProvider.SetCustomerPin(customerId, pin);
                // The component completes only after SetCustomerPin returns, so if that call
                // throws, the result stays unset.
                CompletionSource.TrySetResult(true);
            }
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
    }
}
