using System.Threading.Tasks;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using VuexSharp;

namespace TalvoTia.Store
{
    /// <summary>
    /// Puts the credentials and the customer kept on the device into profile state. When nothing is
    /// kept the state stays without them, and sign-in starts from the login page.
    /// </summary>
    public class LoadCurrentUtilizer : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }

        public LoadCurrentUtilizer(UtilizerProvider utilizerProvider)
        {
            UtilizerProvider = utilizerProvider;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            var customerCredentials = await UtilizerProvider.GetCustomerCredentials();
            if (customerCredentials == null) return;

            context.Commit(nameof(SetCurrentCustomerCredentials), customerCredentials);
            if (UtilizerProvider.GetCustomer(customerCredentials.Value.CustomerId) is TalvoTiaCustomer customer)
            {
                context.Commit(nameof(SetCurrentUtilizer), customer);
            }
        }
    }
}
