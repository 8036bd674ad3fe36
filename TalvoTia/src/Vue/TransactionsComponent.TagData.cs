/*
 * Gives the transactions tab component a tag payload that holds a list of strings.
 */
using System.Collections.Generic;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalvoTia.ViewModel;

namespace TalvoTia.Vue
{
    public partial class TransactionsComponent : TabComponent<bool>, Taggable
    {
        public class TransactionsTagData : TagData<List<string>>, TagData
        {
            /// <summary>
            /// Explicit TagData.Value returns the list as object for callers using the non-generic
            /// interface.
            /// </summary>
            object TagData.Value => Value;
        }
    }
}
