namespace Veltalix.Model.Core
{
    /// <summary>
    /// The app's configuration; each app reads its fields through its own type, and the map
    /// through MapConfiguration.
    /// </summary>
    public interface Configuration
    {
        /// <summary>
        /// What a new password must match.
        /// </summary>
        string PasswordRegex { get; }
    }
}
