using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using TalvoTia.Store;
using VueSharp;

namespace TalvoTia.Provider
{
    /// <summary>
    /// Loads the banners of the campaigns currently published, from the server's banners list; the
    /// same banners go to every page, so the component argument is not used.
    /// </summary>
    public class BannerProviderTealium : TalvoTiaApiProvider, BannerProvider
    {
        public BannerProviderTealium(Bootstrapper bootstrapper, TalvoTiaStore store, AuthenticatedCall authenticatedCall)
            : base(false, bootstrapper, store, authenticatedCall)
        {
        }

        /// <summary>
        /// Any failure (network, authentication, malformed file) comes back as an Error status.
        /// </summary>
        public async Task<CallResult<IEnumerable<Banner>>> GetBanners(Component component)
        {
            try
            {
                var json = await GetApiRoot().AppendPathSegment("banners").GetStringAsync();
                var bannersRoot = JsonConvert.DeserializeObject<DtoBannerRoot>(json);

                return new CallResult<IEnumerable<Banner>>(CallStatus.Success, bannersRoot.contents.ToBanners());
            }
            catch (Exception)
            {
                return new CallResult<IEnumerable<Banner>>(CallStatus.Error, null);
            }
        }
    }
}
