namespace Veltalix.Forms.Model
{
    /// <summary>
    /// An address found by a place search. A prediction has no coordinates; a detailed place has no
    /// distance.
    /// </summary>
    public readonly struct Place
    {
        public string Id { get; }

        public string Name { get; }

        public string SubSpecification { get; }

        public double? Latitude { get; }

        public double? Longitude { get; }

        public double? Distance { get; }

        public Place(string id, string name, string subSpecification, double? latitude, double? longitude, double? distance)
        {
            Id = id;
            Name = name;
            SubSpecification = subSpecification;
            Latitude = latitude;
            Longitude = longitude;
            Distance = distance;
        }
    }
}
