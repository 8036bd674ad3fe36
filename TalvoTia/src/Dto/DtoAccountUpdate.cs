/*
 * Response shape for an account update: a meta block with status and messages, and a data block
 * holding the remaining amount as a decimal and an expiry date.
 */
using System;
using System.Collections.Generic;
namespace TalvoTia.Dto
{
	public class DtoAccountUpdateMeta
	{
		public string status { get; set; }
		public List<object> messages { get; set; }

		public DtoAccountUpdateMeta()
		{
		}
	}

	public class DtoAccountUpdate
	{
		public decimal residual_amount { get; set; }
		public DateTime expire_date { get; set; }

		public DtoAccountUpdate()
		{
		}
	}

	public class DtoAccountUpdateRoot
	{
		public DtoAccountUpdateMeta meta { get; set; }
		public DtoAccountUpdate data { get; set; }

		public DtoAccountUpdateRoot()
		{
		}
	}
}
