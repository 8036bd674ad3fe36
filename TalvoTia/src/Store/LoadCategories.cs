/*
 * Fetches the categories for the product of the current account and commits them with
 * SetCategories. The account is read from the store passed to the constructor, not from the action
 * context. The provider receives only the product id, with its other four arguments null. A
 * missing current account, an expired token or any other non-success status each throw, and
 * nothing is committed in those cases.
 */
using System.Threading.Tasks;
using Bogus.DataSets;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Store;
using System.Diagnostics.CodeAnalysis;

namespace TalvoTia.Store
{
    public class LoadCategories : Action<TcContextState, TalvoTiaState>
    {
        private EntityTranslator EntityTranslator { get; }

        private CategoryProvider CategoryProvider { get; }
        private TalvoTiaStore Store { get; }

        public LoadCategories(EntityTranslator entityTranslator, CategoryProvider categoryProvider, TalvoTiaStore store)
        {
            EntityTranslator = entityTranslator;
            CategoryProvider = categoryProvider;
            this.Store = store;
        }

        public async Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            // A current account must already be selected, for example by LoadAccounts, or this
            // action throws.
            var account = this.Store.State.TcContextState.CurrentAccount;

            if (account.HasValue)
            {
                var productId = account.Value.ProductId;

                var response = await CategoryProvider.GetCategories(productId, null, null, null, null);

                // Tested before the success check so an expired token is reported with its own
                // exception.
                if (response.CallStatus.IsTokenExpiredStatus())
                {
                    throw new TokenExpiredException();
                }

                if (response.CallStatus != CallStatus.Success)
                {
                    throw new UnableToLoadDataException();
                }

                context.Commit("SetCategories", response.Data);
            }
            else
            {
                throw new UnableToLoadDataException();
            }
        }
    }
}
