/*
 * Request body carrying a PIN, a language and a name, all three set by the constructor.
 */
namespace TalvoTia.Dto
{
	public class DtoPinRequest
	{
		public string pin { get; set; }
		public string language { get; set; }
		public string name { get; set; }
		public DtoPinRequest(string pin, string language, string name)
		{
			this.pin = pin;
			this.language = language;
			this.name = name;
		}
	}
}
