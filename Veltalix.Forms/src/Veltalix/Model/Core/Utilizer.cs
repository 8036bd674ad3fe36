namespace Veltalix.Model.Core
{
    /// <summary>
    /// The signed-in user as the utilizer provider keeps it, under its Id.
    /// </summary>
    public interface Utilizer
    {
        string Id { get; }
    }
}
