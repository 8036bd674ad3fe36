/*
 * Keeps the device's push alias in step with the customer's email and then pushes the customer's
 * profile. SyncAlias first engages through the subclass. On the first launch it sets the alias at
 * once; on later launches it waits a delay, compares, and sets the alias only when it differs.
 * SyncRemoteCustomer then sends a profile built from a TalvoTiaCustomer, the stored consents and
 * the accounts, and asks the subclass to sync notification status. Subclasses supply engagement,
 * alias reading and writing, and that sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms.Service.Core;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Dto;
using TalvoTia.Extension;
using TalvoTia.Model;
using TalvoTia.Store;
using Xamarin.Essentials;

namespace TalvoTia.Service.Messaging
{
    public abstract class AbstractPusherMapp : Pusher
    {
        const string FirstLaunchKey = "IS_FIRST_LAUNCH";
        TalvoTiaStore Store { get; }
        ConfigurationProvider ConfigurationProvider { get; }

        public AbstractPusherMapp(TalvoTiaStore store, ConfigurationProvider configurationProvider)
        {
            Store = store;
            ConfigurationProvider = configurationProvider;
        }

        /// <summary>
        /// Because this is async void, callers can neither await it nor observe its errors, and
        /// failures inside the try only reach debug output. The remote sync after the try runs even
        /// when engagement fails or an exception was caught, and it sits outside that catch.
        /// </summary>
        public async void SyncAlias(Customer customer)
        {
            var didSetAlias = false;
            try
            {
                if (await TryEngage())
                {
                    var customerAlias = GetCustomerAlias(customer);

                    if (IsFirstLaunch())
                    {
                        await SetDeviceAlias(customerAlias);
                        // Set after the call completes, regardless of the bool it returns; if the
                        // call throws, the flag stays false.
                        didSetAlias = true;
                    }
                    else
                    {
                        if (await ConfigurationProvider.GetAppConfiguration() is TalvoTiaConfiguration configuration)
                        {
                            // Waits the configured delay before reading the device alias. The alias is
                            // compared only when the app configuration is a TalvoTiaConfiguration;
                            // otherwise it is left unchanged.
                            await Task.Delay(configuration.MappSyncDelayMs);
                            var deviceAlias = await GetDeviceAlias();
                            if (customerAlias != deviceAlias)
                            {
                                await SetDeviceAlias(customerAlias);
                                didSetAlias = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }

            SyncRemoteCustomer(customer, !didSetAlias);
        }

        /// <summary>
        /// Reading consumes the flag: the first call ever returns true, the default for an absent
        /// key, and stores false, so every later call returns false. It is called only after
        /// TryEngage succeeds, so a failed engagement keeps the first launch for next time.
        /// </summary>
        bool IsFirstLaunch()
        {
            var isFirstLaunch = Preferences.Get(FirstLaunchKey, true);
            Preferences.Set(FirstLaunchKey, false);

            return isFirstLaunch;
        }

        string GetCustomerAlias(Customer customer)
        {
            return customer.Email;
        }

        void SyncRemoteCustomer(Customer customer, bool mustCheckAlias)
        {
            // Only a TalvoTiaCustomer is synced. Any other Customer type skips both the profile
            // update and the notification status sync.
            if (customer is TalvoTiaCustomer talvoTiaCustomer)
            {
                var customerConsents = new List<Veltalix.Forms.Model.CustomerConsent>();
                var customerConsentsArray = Store.ProfileModule.State.CustomerConsents;
                if (!customerConsentsArray.IsDefault)
                {
                    customerConsents = customerConsentsArray.ToList();
                }

                var accountsArray = Store.State.TcContextState.Accounts;
                MappUtilities.UpdateUserProfile(new MappUserProfile(talvoTiaCustomer, customerConsents, accountsArray));
                SyncNotificationStatus();
            }
        }

        public abstract Task<bool> TryEngage();
        protected abstract Task<bool> SetDeviceAlias(string alias);
        protected abstract Task<string> GetDeviceAlias();
        protected abstract bool AreNotificationsEnabled { get; }
        protected abstract void SyncNotificationStatus();
    }
}
