/*
 * Gives the online services subcomponent a tag payload that holds a list of strings.
 */
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Ux;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Service;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace TalvoTia.Vue.StoreSubcomponents
{
    public partial class OnlineServicesSubcomponent : AbstractSubcomponent, Taggable
    {
        public class OnlineServicesTagData : TagData<List<string>>, TagData
        {
            /// <summary>
            /// Explicit TagData.Value returns the typed list as object, so code holding only the
            /// non-generic TagData interface can read the payload.
            /// </summary>
            object TagData.Value => Value;
        }
    }
}
