/*
 * Defines the mutations that the profile actions commit by name, and the module that owns
 * ProfileState. Each mutation takes the current state and one value and returns the state produced
 * by the matching With method; none reads other state or calls providers. ProfileModule creates a
 * fresh ProfileState in CreateState and does nothing in DisposeState.
 */
using System.Collections.Generic;
using Veltalix.Forms.Model;
using Veltalix.Model;
using Veltalix.Model.Core;
using TalvoTia.Model;
using VueSharp;
using VuexSharp;

namespace TalvoTia.Store
{
    /// <summary>
    /// Null credentials are accepted; Signout commits null here to clear them.
    /// </summary>
    public class SetCurrentCustomerCredentials : Mutation<ProfileState, CustomerCredentials?>
    {
        public ProfileState Apply(ProfileState state, CustomerCredentials? customerCredentials)
        {
            return state.WithCustomerCredentials(customerCredentials);
        }
    }

    public class SetCurrentCustomerPreferences : Mutation<ProfileState, TalvoTiaCustomerPreferences?>
    {
        public ProfileState Apply(ProfileState state, TalvoTiaCustomerPreferences? customerPreferences)
        {
            return state.WithCustomerPreferences(customerPreferences);
        }
    }

    /// <summary>
    /// Signout commits null here to drop the current customer.
    /// </summary>
    public class SetCurrentUtilizer : Mutation<ProfileState, Utilizer>
    {
        public ProfileState Apply(ProfileState state, Utilizer utilizer)
        {
            return state.WithCurrentUtilizer(utilizer);
        }
    }

    public class SetCurrentCustomerConsents : Mutation<ProfileState, IEnumerable<CustomerConsent>>
    {
        public ProfileState Apply(ProfileState state, IEnumerable<CustomerConsent> customerConsents)
        {
            return state.WithCustomerConsents(customerConsents);
        }
    }

    public class SetLoginStatus : Mutation<ProfileState, string>
    {
        public ProfileState Apply(ProfileState state, string loginStatus)
        {
            return state.WithLogStatus(loginStatus);
        }
    }

    /// <summary>
    /// Passes the store and the mutation and action factories straight to ModuleBase.
    /// </summary>
    public class ProfileModule : ModuleBase<ProfileState, TalvoTiaState>
    {
        public ProfileModule(TalvoTiaStore store, MutationFactory mutationFactory, ActionFactory actionFactory) : base(store, mutationFactory, actionFactory)
        {
        }

        public override void CreateState()
        {
            State = new ProfileState();
        }

        public override void DisposeState()
        {
        }
    }
}
