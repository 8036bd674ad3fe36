/*
 * Asks the injected transactions component to reload. The payload is passed when it is a bool, and
 * false is passed for any other payload, including null. When no component was injected the call
 * is skipped, and the state is never changed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Vue;
using VuexSharp;

namespace TalvoTia.Store
{
    public class ReloadTransactionsList : Action<TcContextState, TalvoTiaState>
    {
        private TransactionsComponent TransactionsComponent { get; }

        public ReloadTransactionsList(TransactionsComponent transactionsComponent)
        {
            TransactionsComponent = transactionsComponent;
        }

        public Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            var reload = payload is bool boolPayload ? boolPayload : false;
            TransactionsComponent?.Reload(reload);

            return Task.CompletedTask;
        }
    }
}
