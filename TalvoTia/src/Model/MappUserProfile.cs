/*
 * Flattens a customer, that customer's consent entries and accounts into one immutable profile.
 * Each property carries a MappFieldName attribute naming its target field. Identity fields are
 * copied from the customer, four consent flags come from looking up fixed consent keys, and four
 * account flags record whether any account has a given product id. MappField holds a name and
 * value pair, and MappFields serializes a list of such pairs to indented JSON.
 */
using Veltalix.Forms.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoTia.Model
{
    public readonly struct MappField
    {
        /// <summary>
        /// When a MappFields list is serialized, these lowercase property names become the JSON
        /// keys "name" and "value".
        /// </summary>
        public string name { get; }
        public string value { get; }

        public MappField(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }

    /// <summary>
    /// Applies only to properties. It stores the target field name and has no behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MappFieldNameAttribute : Attribute
    {
        public string FieldName { get; }

        public MappFieldNameAttribute(string fieldName)
        {
            FieldName = fieldName;
        }
    }

    public readonly struct MappFields
    {
        private List<MappField> Fields { get; }

        public MappFields(List<MappField> fields)
        {
            Fields = fields;
        }

        /// <summary>
        /// Writes the pairs as an indented JSON array in list order, one object with name and value
        /// per pair.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(Fields, Formatting.Indented);
        }
    }

    public readonly struct MappUserProfile
    {
        [MappFieldName("user.CustomAttribute.idBeneficiarioLight")]
        public string ProfileId { get; }

        [MappFieldName("user.LastName")]
        public string LastName { get; }

        [MappFieldName("user.FirstName")]
        public string FirstName { get; }

        [MappFieldName("user.Email")]
        public string Email { get; }

        [MappFieldName("user.CustomAttribute.RealEmail")]
        public string RealEmail { get; }

        [MappFieldName("user.CustomAttribute.FLAG_MKTG_E_STAT")]
        public bool MarketingConsent { get; }

        [MappFieldName("user.CustomAttribute.FLAG_PROFILAZIONE")]
        public bool ProfilingConsent { get; }

        [MappFieldName("user.CustomAttribute.FLAG_MKTG_E_STAT_TERZI")]
        public bool ThirdPartyConsent { get; }

        [MappFieldName("user.CustomAttribute.FLAG_PROFILAZIONE_TERZI")]
        public bool ThirdPartyProfilingConsent { get; }

        [MappFieldName("user.CustomAttribute.Top_Premium_APP")]
        public bool HasTopPremiumAccount { get; }

        [MappFieldName("user.CustomAttribute.Selection_APP")]
        public bool HasSelectionAccount { get; }

        [MappFieldName("user.CustomAttribute.Selection_Easy_APP")]
        public bool HasSelectionEasyAccount { get; }

        [MappFieldName("user.CustomAttribute.Spesa_APP")]
        public bool HasSpesaAccount { get; }

        public MappUserProfile(
            TalvoTiaCustomer customer,
            IEnumerable<CustomerConsent> consents,
            IEnumerable<Account> accounts)
        {
            ProfileId = customer.ProfileId;
            LastName = customer.LastName;
            FirstName = customer.FirstName;
            Email = customer.Email;
            // RealEmail is filled from the same customer.Email as Email, so the two always hold
            // equal values.
            RealEmail = customer.Email;

            // A consent key missing from the list yields false rather than failing.
            MarketingConsent = GetSafeConsent(
                consents: consents,
                key: "FLG_CONSENSO_MKTG_E_STAT");

            ProfilingConsent = GetSafeConsent(
                consents: consents,
                key: "FLG_CONSENSO_PROFILAZIONE");

            ThirdPartyConsent = GetSafeConsent(
                consents: consents,
                key: "FLG_CONS_MKTG_E_STAT_TERZI");

            ThirdPartyProfilingConsent = GetSafeConsent(
                consents: consents,
                key: "FLG_CONS_PROFIL_TERZI");

            HasTopPremiumAccount = GetSafeAccount(accounts: accounts, productId: "PW");
            HasSelectionAccount = GetSafeAccount(accounts: accounts, productId: "LW");
            HasSelectionEasyAccount = GetSafeAccount(accounts: accounts, productId: "EW");
            HasSpesaAccount = GetSafeAccount(accounts: accounts, productId: "SW");
        }

        /// <summary>
        /// Casting to CustomerConsent? makes FirstOrDefault return null when no key matches,
        /// instead of a default struct. This lets an absent consent be told apart from one whose
        /// Value is false. With duplicate keys, the first match in enumeration order wins. A null
        /// consents sequence makes Where throw ArgumentNullException.
        /// </summary>
        private static bool GetSafeConsent(IEnumerable<CustomerConsent> consents, string key)
        {
            var result = false;
            var maybeConsent = consents
                .Where(c => c.Key == key)
                .Cast<CustomerConsent?>()
                .FirstOrDefault();

            if (maybeConsent.HasValue)
            {
                result = maybeConsent.Value.Value;
            }

            return result;
        }

        /// <summary>
        /// True when at least one account's ProductId equals productId under ordinal,
        /// case-sensitive string equality; an empty sequence gives false. Example: accounts with
        /// product ids "SW" and "PW" set HasSpesaAccount and HasTopPremiumAccount and leave the
        /// other two flags false.
        /// </summary>
        private static bool GetSafeAccount(IEnumerable<Account> accounts, string productId)
        {
            return accounts
                .Where(a => a.ProductId == productId)
                .Cast<Account?>()
                .Any();
        }
    }
}
