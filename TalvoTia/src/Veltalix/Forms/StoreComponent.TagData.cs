/*
 * Gives the store map component a tag payload that holds a list of strings.
 */
using System.Collections.Generic;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using TalvoTia.Model;

namespace Veltalix.Forms
{
    public partial class StoreComponent : MapComponent<RetailerPageConfiguration, TalvoTiaRetailerSearchFilters>, Taggable
    {
        public class StoresTagData : TagData<List<string>>, TagData
        {
            /// <summary>
            /// Explicit TagData.Value returns the typed list as object, so code using the
            /// non-generic interface can read it.
            /// </summary>
            object TagData.Value => Value;
        }
    }
}
