/*
 * Shows a page for a user with no wallet, greets them by first name, and finishes with true when
 * they leave it. CreatePresenter builds the page, Configure gives it HandleExit, and Initialize
 * fills in the name from the store's profile state.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Model.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;

namespace TalvoTia.Vue
{
    public class NoWalletPageComponent : MainPageComponent<bool, bool>
    {
        public NoWalletPageComponent(TalvoTiaStore store)
        {
            Store = store;
        }

        private TalvoTiaStore Store { get; set; }
        private string Pin { get; set; }

        /// <summary>
        /// Null when the presenter is not a NoWalletPage, so Configure and Initialize rely on
        /// CreatePresenter having built this type.
        /// </summary>
        private NoWalletPage NoWalletPage => Presenter as NoWalletPage;

        protected override Task Configure(bool state)
        {
            NoWalletPage.Configure(HandleExit);

            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter()
        {
            return new NoWalletPage();
        }

        protected override Task Initialize(bool state)
        {
            var firstName = string.Empty;
            // Only a TalvoTiaCustomer carries a first name; any other utilizer, or none, leaves
            // the greeting name empty.
            if (Store.ProfileModule.State.CurrentUtilizer is TalvoTiaCustomer talvoTiaCustomer)
            {
                firstName = talvoTiaCustomer.FirstName;
            }

            NoWalletPage.Initialize(firstName);

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        private Task HandleExit()
        {
            // TrySetResult ignores a second exit once a result is set, and the null check skips
            // the call when there is no completion source.
            CompletionSource?.TrySetResult(true);

            return Task.CompletedTask;
        }
    }
}
