/*
 * Contract for a component exposing a settable list of stacked components.
 */
using System.Collections.Generic;
using VueSharp;

namespace Veltalix.Forms
{
    public interface INavigationStackComponent
    {
        List<Component> NavigationStack { get; set; }
    }
}
