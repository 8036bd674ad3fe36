/*
 * Immutable record of a single amount tied to a category id, a timestamp and a retailer name; the
 * constructor stores the values unchanged and uses decimal for exact base-10 arithmetic.
 */
using System;

namespace TalvoTia.Model
{
    public readonly struct Transaction
    {
        public string CategoryId { get; }
        public decimal Amount { get; }
        public DateTime Timestamp { get; }
        public string RetailerName { get; }

        public Transaction(string categoryId, decimal amount, DateTime timestamp, string retailerName)
        {
            CategoryId = categoryId;
            Amount = amount;
            Timestamp = timestamp;
            RetailerName = retailerName;
        }
    }
}
