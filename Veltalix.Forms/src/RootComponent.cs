/*
 * Root of the component tree: exposes the container page and its layouts, keeps the list of pushed
 * components, and serves as overlay host by placing overlays directly in RootLayout.
 * PresentInternal has nothing extra to show.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class RootComponent : AbstractComponent<Boolean, Boolean>, OverlayHost, INavigationStackComponent
    {
        /// <summary>
        /// The screens pushed full screen over the root.
        /// </summary>
        public List<Component> NavigationStack { get; set; } = new List<Component>();

        public abstract Page ContainerPage { get; }

        public abstract AbsoluteLayout RootLayout { get; }

        public abstract AbsoluteLayout TabContentLayout { get; }

        public AbsoluteLayout OverlayContainer => RootLayout;

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }
    }
}
