namespace Veltalix.Core.ViewModels
{
    public static class ApiCollectionViewModel
    {
        /// <summary>
        /// The id of the filter option that stands for "all" ("Todos"); choosing it clears the
        /// other options.
        /// </summary>
        public const string ANY_OPTION = "0";
    }
}
