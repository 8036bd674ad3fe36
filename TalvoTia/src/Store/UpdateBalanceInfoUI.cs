/*
 * Asks the home and transactions components to refresh their balance display, using the components
 * given to the constructor, and completes synchronously.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Vue;
using VuexSharp;

namespace TalvoTia.Store
{
    /// <summary>
    /// Tells the home and transactions screens to refresh their balance display. Either screen may
    /// be absent.
    /// </summary>
    public class UpdateBalanceInfoUI : Action<TcContextState, TalvoTiaState>
    {
        private HomeComponent HomeComponent { get; }
        private TransactionsComponent TransactionsComponent { get; }

        public UpdateBalanceInfoUI(HomeComponent homeComponent, TransactionsComponent transactionsComponent)
        {
            HomeComponent = homeComponent;
            TransactionsComponent = transactionsComponent;
        }

        public Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            // The home component is asked first. The payload and the context are not read, so any
            // payload gives the same result.
            HomeComponent?.UpdateBalanceInfo();
            TransactionsComponent?.UpdateBalanceInfo();

            return Task.CompletedTask;
        }
    }
}
