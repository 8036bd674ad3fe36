namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// An entity whose name the entity translator gives in the user's language.
    /// </summary>
    public interface LocalizableEntity
    {
        string Id { get; }

        string Name { get; }
    }
}
