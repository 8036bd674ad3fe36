/*
 * Lists the three outcomes an automatic sign-in attempt can report.
 */
namespace TalvoTia.Model
{
    public enum AutoSigninResult
    {
        Authenticated,
        ShouldUseAlternativeSignin,
        ShouldChangeUser
    }
}
