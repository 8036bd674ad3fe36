/*
 * Gives a nested venue reply shape with settable, lower-case properties: DtoVenuesRoot holds meta
 * and a Response, which holds the venue list and a confident flag. Each Venue carries its
 * location, categories and venue page.
 */
using System.Collections.Generic;

namespace TalvoTia.Dto
{
    public class Venue
    {
        public string id { get; set; }
        public string name { get; set; }
        public Location location { get; set; }
        public List<VenueCategory> categories { get; set; }
        public string referralId { get; set; }
        public bool hasPerk { get; set; }
        public VenuePage venuePage { get; set; }
    }

    public class Response
    {
        public List<Venue> venues { get; set; }
        public bool confident { get; set; }
    }

    public class DtoVenuesRoot
    {
        public DtoVenuesMeta meta { get; set; }
        public Response response { get; set; }
    }
}
