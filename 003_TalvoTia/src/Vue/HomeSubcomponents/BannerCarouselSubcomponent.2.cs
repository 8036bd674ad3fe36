using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Ux;
using Xamarin.Forms;
using TalvoTia.Model.Core;
using TalvoTia.Service.Core;
using Veltalix.Forms.VueState;
using Veltalix.Forms.VueState.Core;
using Veltalix.Forms.Ux.Behaviors;
using Veltalix.Forms.Service;
using TalvoTia.Provider.Core;
using TalvoTia.Ux;
using TalvoTia.Model;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public partial class BannerCarouselSubcomponent : HomeSubcomponent<BannerCarouselConfiguration>
    {
        /// <summary>
        /// Tag payload with a single string; the explicit TagData.Value returns it as object for
        /// non-generic tag handling.
        /// </summary>
        public class BannerTagData : TagData<string>, TagData
        {
            object TagData.Value => Value;
        }
    }
}
