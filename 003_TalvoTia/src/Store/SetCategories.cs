using System.Collections.Generic;
using Bogus.DataSets;
using Veltalix.Core.Utils;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Service.Store;
using Veltalix.Forms.Service.Store.Custom;
using Veltalix.Forms.Store;
using Veltalix.Forms.Store.Custom;
using MR.Gestures;
using TalvoTia.Provider.Core;
using TalvoTia.Controller.Core;
using TalvoTia.Controller;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;

namespace TalvoTia.Store
{
    /// <summary>
    /// Replaces the category list in the context state with the given categories.
    /// </summary>
    public class SetCategories : Mutation<TcContextState, IEnumerable<Category>>
    {
        public TcContextState Apply(TcContextState state, IEnumerable<Category> categories)
        {
            state = state.WithCategories(categories);

            return state;
        }
    }
}
