/*
 * Carries two read-only flags to the courtesy page, and both are fixed when the value is
 * constructed.
 */
namespace TalvoTia.Model
{
    /// <summary>
    /// Immutable flags passed to the courtesy page.
    /// </summary>
    public readonly struct CourtesyPageConfiguration
    {
        public bool CanGoBackToSignin { get; }
        public bool IsNoAccountContext { get; }
        /// <summary>
        /// If a caller omits isNoAccountContext it stays false, so only callers that pass true mark
        /// the page as a no-account context.
        /// </summary>
        public CourtesyPageConfiguration(bool canGoBackToSignin, bool isNoAccountContext = false)
        {
            CanGoBackToSignin = canGoBackToSignin;
            IsNoAccountContext = isNoAccountContext;
        }
    }
}
