namespace Veltalix.Forms.Model
{
    /// <summary>
    /// The profile data the server keeps for a customer; each app reads it through its own type.
    /// </summary>
    public interface CustomerData
    {
    }
}
