/*
 * Transaction list response: a list of entries, each with a channel, a store name and address, a
 * numeric sector category reference, a timestamp, a decimal amount and a type string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;

namespace TalvoTia.Dto
{
	public class DtoTransactionsMeta
	{
		public string status { get; set; }
		public List<object> messages { get; set; }

		public DtoTransactionsMeta()
		{
		}
	}

	public class DtoTransaction
	{
		public string channel { get; set; }
		public string store_name { get; set; }
		public int sector_category_ref { get; set; }
		public string address { get; set; }
		public DateTime datetime { get; set; }
		/// <summary>
		/// Using decimal keeps money amounts in exact base-10 digits.
		/// </summary>
		public decimal amount { get; set; }
		public string type { get; set; }

		public DtoTransaction()
		{
		}
	}

	public class DtoTransactionsRoot
	{
		public DtoVenuesMeta meta { get; set; }
		public List<DtoTransaction> data { get; set; }

		public DtoTransactionsRoot()
		{
		}
	}

}
