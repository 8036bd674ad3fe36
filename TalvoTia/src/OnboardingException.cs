namespace TalvoTia
{
    using System;

    /// <summary>
    /// The onboarding web page ended without completing.
    /// </summary>
    public class OnboardingException : Exception
    {
        public OnboardingException()
        {
        }
    }
}
