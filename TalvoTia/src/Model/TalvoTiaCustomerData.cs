/*
 * Immutable snapshot of a customer's data for the CustomerData contract, carrying identity fields,
 * a token, the profile id and onboarding-state flags; the constructor stores every argument
 * unchanged and nothing can be modified afterwards.
 */
using Veltalix.Forms.Model;

namespace TalvoTia.Model
{
    public readonly struct TalvoTiaCustomerData : CustomerData
    {
        public string Email { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string WebViewToken { get; }
        public string ProfileId { get; }
        public bool WasMandatoryInformationEvaluated{get;}
        /// <summary>
        /// No range check is applied, so any int is kept as given, including negative values.
        /// </summary>
        public int PersonalDataPercentageCompletion{get;}
        public bool MustViewWizard{get;}

        public TalvoTiaCustomerData(string email, string firstName, string lastName, string webViewToken, string profileId, bool wasMandatoryInformationEvaluated, int personalDataPercentageCompletion, bool mustViewWizard)
        {
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            WebViewToken = webViewToken;
            ProfileId = profileId;
            WasMandatoryInformationEvaluated = wasMandatoryInformationEvaluated;
            PersonalDataPercentageCompletion = personalDataPercentageCompletion;
            MustViewWizard = mustViewWizard;
        }
    }
}
