namespace Veltalix.Forms.Provider.Core
{
    /// <summary>
    /// What the request header extensions send: the customer's token and the app's client keys.
    /// </summary>
    public interface ApiProvider
    {
        string AccessToken { get; }

        string ClientId { get; }

        string ClientSecret { get; }
    }
}
