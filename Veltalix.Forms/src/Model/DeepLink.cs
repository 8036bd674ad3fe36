using System.Collections.Generic;
using System.Linq;

namespace Veltalix.Forms.Model
{
    /// <summary>
    /// An address that opens the app, for example talvotia://storedetail?id=12.
    /// </summary>
    public readonly struct DeepLink
    {
        public string Host { get; }

        public string Path { get; }

        public string Scheme { get; }

        /// <summary>
        /// Null when the address has no query.
        /// </summary>
        public Dictionary<string, string> QueryParams { get; }

        /// <summary>
        /// The host followed by the path segments: talvotia://profile gives [profile], and
        /// https://app.example/open/storelist gives [app.example, open, storelist].
        /// </summary>
        public IEnumerable<string> CombinedPath =>
            new[] { Host }.Concat((Path ?? string.Empty).Split('/')).Where(s => !string.IsNullOrEmpty(s));

        public DeepLink(string host, string path, string scheme, Dictionary<string, string> queryParams)
        {
            Host = host;
            Path = path;
            Scheme = scheme;
            QueryParams = queryParams;
        }
    }
}
