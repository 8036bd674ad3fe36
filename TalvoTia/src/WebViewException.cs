namespace TalvoTia
{
    using System;

    /// <summary>
    /// The onboarding web page ended with an error.
    /// </summary>
    public class WebViewException : Exception
    {
        public WebViewException()
        {
        }
    }
}
