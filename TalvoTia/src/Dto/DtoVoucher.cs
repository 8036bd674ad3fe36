/*
 * Voucher response: meta status and messages, then one voucher with a code line string, an expiry
 * date and time, a decimal amount and a reference.
 */
using System;
using System.Collections.Generic;
namespace TalvoTia.Dto
{
	public class DtoVoucherMeta
	{
		public string status { get; set; }
		public List<object> messages { get; set; }

		public DtoVoucherMeta()
		{
		}
	}

	public class DtoVoucher
	{
		public string encrypt_code_line { get; set; }
		public DateTime expire_date_time { get; set; }
		public decimal amount { get; set; }
		public string @ref { get; set; }

		public DtoVoucher()
		{
		}
	}

	public class DtoVoucherRoot
	{
		public DtoVoucherMeta meta { get; set; }
		public DtoVoucher data { get; set; }

		public DtoVoucherRoot()
		{
		}
	}


}
