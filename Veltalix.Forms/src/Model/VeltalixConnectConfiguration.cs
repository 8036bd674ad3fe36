namespace Veltalix.Forms.Model
{
    /// <summary>
    /// The sign-in server and the client the app signs in as (OpenID Connect with PKCE).
    /// </summary>
    public readonly record struct VeltalixConnectConfiguration(
        string RootUrl,
        string ResponseType,
        string ClientId,
        string Scope,
        string RedirectUri,
        string PostLogoutRedirectUri,
        string State,
        string Nonce,
        string BrandFilter,
        string BrandingLanguage);

    /// <summary>
    /// The page that connects the customer to another service.
    /// </summary>
    public readonly record struct VeltalixAutoconnectConfiguration(string RootUrl);
}
