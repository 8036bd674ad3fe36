/*
 * Empty CollectionView subclass, marked obsolete, with no added behavior.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms.Controls.Internal
{
    [Obsolete("Non usare questo fino alla fix della CollectionView su Xamarin.Forms")]
    public class InternalHorizontalFiltersCollectionView : CollectionView
    {
    }
}
