/*
 * Serves banners from a JSON file embedded in the assembly rather than from a remote call. The
 * resource is read whole and deserialized into DtoBannerRoot, and its contents are converted with
 * ToBanners. The result is wrapped in an already-completed task with Success status.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Xform;
using Flurl.Http;
using Newtonsoft.Json;
using VueSharp;

namespace TalvoTia.Provider
{
    public class BannerProviderFake : BannerProvider
    {
        /// <summary>
        /// The component argument is not used, so every call returns the same banners.
        /// </summary>
        public Task<CallResult<IEnumerable<Banner>>> GetBanners(Component component)
        {
            IEnumerable<Banner> banners = null;

            using var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("TalvoTia.Configuration.banners.json");
            using var reader = new StreamReader(resource);

            var result = reader.ReadToEnd();

            var bannersRoot = JsonConvert.DeserializeObject<DtoBannerRoot>(result);

            banners = bannersRoot.contents.ToBanners();

            return Task.FromResult(new CallResult<IEnumerable<Banner>>(CallStatus.Success, banners));
        }
    }
}
