/*
 * An immutable store record that keeps the id, name, city, address, category, coordinates,
 * e-merchant flag and website. Its constructor accepts province, country and icon as well but
 * stores none of them.
 */
namespace Veltalix.Forms.Model
{
    /// <summary>
    /// A store, physical or online (e-merchant).
    /// </summary>
    public readonly struct Retailer
    {
        public string Id { get; }

        public string Name { get; }

        public string City { get; }

        public string Address { get; }

        public string CategoryId { get; }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool IsEmerchant { get; }

        public string WebSiteUrl { get; }

        /// <summary>
        /// Province, country and icon are not kept: nothing shows them.
        /// </summary>
        public Retailer(string id, string name, string municipalityName, string provinceName, string countryName, string address, string categoryRef, double latitude, double longitude, bool isEmerchant, string iconRef, string website)
        {
            Id = id;
            Name = name;
            City = municipalityName;
            Address = address;
            CategoryId = categoryRef;
            Latitude = latitude;
            Longitude = longitude;
            IsEmerchant = isEmerchant;
            WebSiteUrl = website;
        }

        /// <summary>
        /// Builds a copy with only the category replaced. City is passed back in as the
        /// municipality, and nulls stand in for province, country and icon, which the constructor
        /// drops anyway.
        /// </summary>
        public Retailer WithCategory(string categoryId) =>
            new Retailer(Id, Name, City, null, null, Address, categoryId, Latitude, Longitude, IsEmerchant, null, WebSiteUrl);
    }
}
