namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// Something shown on the map.
    /// </summary>
    public interface GeolocalizableEntity
    {
        string Id { get; }

        string Name { get; }

        double Latitude { get; }

        double Longitude { get; }

        /// <summary>
        /// Whether tapping its pin or row selects it.
        /// </summary>
        bool IsClickable { get; }
    }
}
