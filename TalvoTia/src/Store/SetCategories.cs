/*
 * Mutation that replaces the categories in the context state with the sequence committed by
 * LoadCategories, passed to WithCategories without filtering.
 */
using System.Collections.Generic;
using Bogus.DataSets;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;

namespace TalvoTia.Store
{
    public class SetCategories : Mutation<TcContextState, IEnumerable<Category>>
    {
        public TcContextState Apply(TcContextState state, IEnumerable<Category> categories)
        {
            state = state.WithCategories(categories);

            return state;
        }
    }
}
