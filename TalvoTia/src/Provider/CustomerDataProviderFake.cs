/*
 * Supplies the same fake customer for any customerId and does not support the consent operations.
 * The customer is a private read-only struct exposed through the CustomerData interface.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Provider.Core;

namespace TalvoTia.Provider
{
    public class CustomerDataProviderFake: CustomerDataProvider
    {
        public async Task<CallResult<CustomerData>> GetCustomerData(string customerId)
        {
            // The customerId is ignored, and casting the struct to the interface boxes it.
            var customerData = (CustomerData)new FakeCustomerData(
                email: "jane.doe@mail.example",
                firstName: "Jane",
                lastName: "Doe", 
                webViewToken: "12345");

            return new CallResult<CustomerData>(CallStatus.Success, customerData);
        }

        /// <summary>
        /// The method is not async, so the exception is thrown when the method is called rather
        /// than stored in a returned task. PutCustomerConsents behaves the same way.
        /// </summary>
        public Task<CallResult<IEnumerable<CustomerConsent>>> GetCustomerConsents(string customerId)
        {
            throw new System.NotSupportedException();
        }

        public Task<CallResult<bool>> PutCustomerConsents(string customerId, IEnumerable<CustomerConsent> consents)
        {
            throw new System.NotSupportedException();
        }

        private readonly struct FakeCustomerData : CustomerData
        {
            public string Email { get; }

            public string FirstName { get; }

            public string LastName { get; }

            public string WebViewToken { get; }

            public FakeCustomerData(string email, string firstName, string lastName, string webViewToken)
            {
                Email = email;

                FirstName = firstName;

                LastName = lastName;

                WebViewToken = webViewToken;
            }
        }
    }
}
