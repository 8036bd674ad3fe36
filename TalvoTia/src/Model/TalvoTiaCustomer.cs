/*
 * Immutable customer record that meets both the Customer and Utilizer contracts; the constructor
 * stores all six values exactly as passed, with no validation, so null strings stay null and any
 * change needs a new instance.
 */
using Veltalix.Model.Core;

namespace TalvoTia.Model
{
    public readonly struct TalvoTiaCustomer : Customer, Utilizer
    {
        public string Id { get; }
        public string Email { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string ProfileId { get; }
        public bool ShouldPerformOnboarding { get; }

        public TalvoTiaCustomer(string id, string email, string firstName, string lastName, string profileId, bool shouldPerformOnboarding)
        {
            Id = id;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            ProfileId = profileId;
            ShouldPerformOnboarding = shouldPerformOnboarding;
        }
    }
}
