/*
 * Gives the banner carousel subcomponent a tag payload that holds one string.
 */
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Xamarin.Forms;
using TalvoTia.Model.Core;
using Veltalix.Forms.Service;
using TalvoTia.Provider.Core;
using TalvoTia.Ux;
using TalvoTia.Model;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public partial class BannerCarouselSubcomponent : HomeSubcomponent<BannerCarouselConfiguration>
    {
        public class BannerTagData : TagData<string>, TagData
        {
            /// <summary>
            /// Explicit TagData.Value returns the string as object, so code using the non-generic
            /// TagData interface can still read it.
            /// </summary>
            object TagData.Value => Value;
        }
    }
}
