namespace TalvoTia
{
    using System;

    /// <summary>
    /// Raised when data the app needs could not be loaded; the type alone tells the catcher.
    /// </summary>
    public class UnableToLoadDataException : Exception
    {
        public UnableToLoadDataException()
        {
        }
    }
}
