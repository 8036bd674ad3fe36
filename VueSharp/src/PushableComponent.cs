/*
 * Component variant that carries a PushMode, tabbed or full screen, and a PushedAgain
 * notification.
 */
using System;

namespace VueSharp
{
    public interface PushableComponent : Component, IDisposable
    {
        PushMode PushMode { get; set; }
        void PushedAgain();
    }

    public enum PushMode
    {
        Tabbed,

        FullScreen
    }

}
