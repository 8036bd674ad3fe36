using Veltalix.Forms.Proxy;
using Flurl.Http.Configuration;

namespace Veltalix.Forms.Extensions
{
    public static class DebugExtensions
    {
        public static void MakeAppCharlesable(string host, string port)
        {
            var address = "http://" + host + ":" + port;
            // The change is global, so it affects every later Flurl call that uses the default
            // settings.
            Flurl.Http.FlurlHttp.Configure(settings =>
            {
                settings.HttpClientFactory = new ProxyHttpClientFactory(address);
            });
        }
    }
}
