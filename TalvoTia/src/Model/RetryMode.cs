/*
 * Lists the two things a retry repeats: fetching data or signing in.
 */
namespace TalvoTia.Model
{
    public enum RetryMode
    {
        RetryGetData,
        RetrySignin
    }
}
