using System.Net;
using System.Net.Http;
using Flurl.Http.Configuration;

namespace Veltalix.Forms.Proxy
{
    /// <summary>
    /// Sends every request through an HTTP proxy, to watch the app's traffic while debugging.
    /// </summary>
    public class ProxyHttpClientFactory : DefaultHttpClientFactory
    {
        private string Address { get; }

        public ProxyHttpClientFactory(string address)
        {
            Address = address;
        }

        public override HttpMessageHandler CreateMessageHandler() => new HttpClientHandler
        {
            Proxy = new WebProxy(Address),
            UseProxy = true
        };
    }
}
