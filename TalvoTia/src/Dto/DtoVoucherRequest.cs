/*
 * Request body asking for a voucher of the given decimal amount.
 */
namespace TalvoTia.Dto
{
	public class DtoVoucherRequest
	{
		public decimal amount { get; set; }

		public DtoVoucherRequest(decimal amount)
		{
			this.amount = amount;
		}
	}
}
