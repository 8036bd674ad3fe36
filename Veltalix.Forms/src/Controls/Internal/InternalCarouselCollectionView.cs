/*
 * Empty CollectionView subclass, marked obsolete, that adds no behavior of its own.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms.Controls.Internal
{
    [Obsolete("Non usare questo fino alla fix della CollectionView su Xamarin.Forms, usare invece MrHorizontalFiltersSelector")]
    public class InternalCarouselCollectionView : CollectionView
    {
    }
}
