/*
 * Immutable value types describing a customer account. The constructor sets every property once,
 * and WithResidualAmount is the only method here that yields an altered account, which it does by
 * rebuilding the whole struct. AccountUpdate separately pairs an expiration date with a residual
 * amount and is not referenced by Account.
 */
using System;

namespace TalvoTia.Model
{
    public readonly struct AccountUpdate
    {
        public DateTime ExpirationDate { get; }
        public decimal ResidualAmount { get; }

        public AccountUpdate(DateTime expirationDate, decimal residualAmount)
        {
            ExpirationDate = expirationDate;
            ResidualAmount = residualAmount;
        }
    }

    public readonly struct Account
    {
        #region Identity

        public string Id { get; }

        public string Name { get; }
        public string ProductId { get; }
        public DateTime ExpirationDate { get; }

        #endregion

        #region Wallet

        public decimal InitialAmount { get; }
        public decimal ResidualAmount { get; }

        #endregion

        #region Optionals

        public bool HasCampaign { get; }
        public string CampaignName { get; }
        public string CircuitId { get; }

        #endregion

        /// <summary>
        /// hasCampaign and campaignName may be omitted and then default to false and null. Nothing
        /// here checks that a campaign name is present when the flag is true.
        /// </summary>
        public Account(
            string id,
            string name,
            string productId,
            string circuitId,
            DateTime expirationDate,
            decimal initialAmount,
            decimal residualAmount,
            bool hasCampaign = false,
            string campaignName = null)
        {
            Id = id;
            Name = name;
            ProductId = productId;
            CircuitId = circuitId;
            ExpirationDate = expirationDate;
            InitialAmount = initialAmount;
            ResidualAmount = residualAmount;
            HasCampaign = hasCampaign;
            CampaignName = campaignName;
        }

        /// <summary>
        /// Copies every other property by name into a new struct. If a property is added to Account
        /// it must also be passed here, or copies would silently reset it to its default.
        /// </summary>
        public Account WithResidualAmount(decimal residualAmount)
        {
            return new Account(
                id: Id,
                name: Name,
                productId: ProductId,
                circuitId: CircuitId,
                expirationDate: ExpirationDate,
                initialAmount: InitialAmount,
                residualAmount: residualAmount,
                hasCampaign: HasCampaign,
                campaignName: CampaignName);
        }
    }
}
