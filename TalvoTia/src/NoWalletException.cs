/*
 * Defines a parameterless exception type with no added state, so callers can tell it apart only by
 * its type.
 */
namespace TalvoTia
{
    using System;

    public class NoWalletException : Exception
    {
        #region Public methods

        /// <summary>
        /// Passes no message, so Message keeps the base Exception default.
        /// </summary>
        public NoWalletException()
        {
        }

        #endregion Public methods

        #region Protected methods
        #endregion Protected methods

        #region Private methods
        #endregion Private methods
    }
}
