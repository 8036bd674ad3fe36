/*
 * Read-only category of Id and Name that implements LocalizableEntity, with a shared wildcard
 * instance.
 */
namespace Veltalix.Forms.Model
{
    using Core;

    public readonly struct Category : LocalizableEntity
    {
        public const string WildcardCategoryId = "";

        public string Id { get; }

        public string Name { get; }

        /// <summary>
        /// Exposes Id under the name that LocalizableEntity requires.
        /// </summary>
        public string RetailerIdEquatable => Id;

        public Category(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Built from WildcardCategoryId with the name "Tutti".
        /// </summary>
        public static Category WildcardCategory = new Category(WildcardCategoryId, "Tutti");
    }
}
