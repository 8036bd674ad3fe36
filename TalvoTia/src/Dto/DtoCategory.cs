/*
 * Category list response: meta status and messages, then a list of categories, each with a
 * reference and a description. The @ prefix lets the C# keyword ref serve as a property name.
 */
using System.Collections.Generic;
namespace TalvoTia.Dto
{
	public class DtoCategoryMeta
	{
		public string status { get; set; }
		public List<object> messages { get; set; }

		public DtoCategoryMeta()
		{
		}
	}

	public class DtoCategory
	{
		public string @ref { get; set; }
		public string description { get; set; }

		public DtoCategory()
		{
		}
	}

	public class DtoCategoryRoot
	{
		public DtoCategoryMeta meta { get; set; }
		public List<DtoCategory> data { get; set; }
        
		public DtoCategoryRoot()
		{
		}
	}

}
