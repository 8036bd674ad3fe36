/*
 * Retailer list response: meta status and messages, then a list of stores, each with contact
 * details, address parts, coordinates, a distance, a website, an e-merchant flag and a sector
 * category reference kept as a string.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
	public class DtoRetailerMeta
	{
		public string status { get; set; }
		public List<object> messages { get; set; }

		public DtoRetailerMeta()
		{
		}
	}

	public class DtoRetailer
	{
		public string store_name { get; set; }
		public string store_ref { get; set; }
		public string phone_number { get; set; }
		public string email { get; set; }
		public string municipality_name { get; set; }
		public string province { get; set; }
		public string zip_code { get; set; }
		public double latitude { get; set; }
		public double longitude { get; set; }
		/// <summary>
		/// Distance is a double, and the code states no unit for it.
		/// </summary>
		public double distance { get; set; }
		public string address { get; set; }
		public string website { get; set; }
        public bool flg_emerchant { get; set; }
		public string sector_category_ref { get; set;}
		public DtoRetailer()
		{
		}
	}

	public class DtoRetailerRoot
	{
		public DtoRetailerMeta meta { get; set; }
		public List<DtoRetailer> data { get; set; }

		public DtoRetailerRoot()
		{
		}
	}

}
