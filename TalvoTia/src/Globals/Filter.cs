namespace TalvoTia.Globals
{
    /// <summary>
    /// Values with a meaning of their own in the home template's store filters.
    /// </summary>
    public static class Filter
    {
        /// <summary>
        /// A given filter holding this matches every store.
        /// </summary>
        public const string WildcardSymbol = "*";
    }
}
