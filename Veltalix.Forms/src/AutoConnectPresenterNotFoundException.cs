namespace Veltalix.Forms
{
    /// <summary>
    /// Raised when the router finds no layout to host the autoconnect page in.
    /// </summary>
    public class AutoConnectPresenterNotFoundException : System.Exception
    {
    }
}
