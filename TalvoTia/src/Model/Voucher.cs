/*
 * Immutable voucher value with an id, a decimal amount and a code, stored exactly as passed to the
 * constructor.
 */
namespace TalvoTia.Model
{
    public readonly struct Voucher
    {
        public string Id { get; }
        public decimal Amount { get; }
        public string Code { get; }

        public Voucher(string id, decimal amount, string code)
        {
            Id = id;
            Amount = amount;
            Code = code;
        }
    }
}
