/*
 * Venue data shapes: a meta with an integer code and a request id, and a location with address
 * text, coordinates, labeled coordinate pairs, an integer distance and address parts, plus
 * category, icon and page types. LabeledLatLng, Location, Icon, VenueCategory and VenuePage
 * declare no constructor, so each gets the implicit public parameterless one.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
	public class DtoVenuesMeta
	{
		public int code { get; set; }
		public string requestId { get; set; }

		public DtoVenuesMeta()
		{
		}
	}

	public class LabeledLatLng
	{
		public string label { get; set; }
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Location
	{
		public string address { get; set; }
		public double lat { get; set; }
		public double lng { get; set; }
		public List<LabeledLatLng> labeledLatLngs { get; set; }
		public int distance { get; set; }
		public string cc { get; set; }
		public string city { get; set; }
		public string state { get; set; }
		public string country { get; set; }
		public List<string> formattedAddress { get; set; }
		public string postalCode { get; set; }
		public string crossStreet { get; set; }
		public string neighborhood { get; set; }
	}

	public class Icon
	{
		public string prefix { get; set; }
		public string suffix { get; set; }
	}

	public class VenueCategory
	{
		public string id { get; set; }
		public string name { get; set; }
		public string pluralName { get; set; }
		public string shortName { get; set; }
		public Icon icon { get; set; }
		public bool primary { get; set; }
	}

	public class VenuePage
	{
		public string id { get; set; }
	}
}
