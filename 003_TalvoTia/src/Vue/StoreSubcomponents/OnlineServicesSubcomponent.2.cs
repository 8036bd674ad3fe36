using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Ux;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Service.Core;
using TalvoTia.Ux;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Service;
using TalvoTia.Service.Provider.Core;
using Veltalix.Forms.VueState;
using Veltalix.Forms.VueState.Core;
using Veltalix.Forms.Ux.Behaviors;
using Xamarin.Essentials;
using Chameleon = Veltalix.Forms.Ux.Chameleon;
using System.Collections.Generic;

namespace TalvoTia.Vue.StoreSubcomponents
{
    public partial class OnlineServicesSubcomponent : AbstractSubcomponent, Taggable
    {
        /// <summary>
        /// Tag payload holding a list of strings for this subcomponent; the explicit TagData.Value
        /// exposes the typed list as object for code that only knows the non-generic interface.
        /// </summary>
        public class OnlineServicesTagData : TagData<List<string>>, TagData
        {
            object TagData.Value => Value;
        }
    }
}
