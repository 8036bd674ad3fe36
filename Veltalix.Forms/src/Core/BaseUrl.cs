/*
 * Declares a one-method contract whose Get returns a string, with the value left to each
 * implementation.
 */
namespace Veltalix.Forms.Core
{
    public interface BaseUrl
    {
        string Get();
    }
}
