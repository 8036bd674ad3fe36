/*
 * Plain settings for one popup button: title, style name, command and type.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public struct PopupButtonConfiguration
    {
        public string Title { get; set; }
        public string Style { get; set; }
        public Command Command { get; set; }
        public PopupButtonType Type { get; set; }
    }
}
