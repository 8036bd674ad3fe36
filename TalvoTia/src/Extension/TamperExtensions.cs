/*
 * Decides whether the device-tampering warning still has to be shown, and presents it.
 * ShouldShowTamperingPopup reads the persisted flag from the context module's preferences.
 * OpenTamperPopup builds a popup configuration with localized texts, presents it through the
 * router and returns the user's "don't show again" answer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Xamarin.Essentials;
using TalvoTia.Vue;
using VueSharp;
using Xamarin.Forms;
using NGettext;

namespace TalvoTia.Extension
{
    public static class TamperExtensions
    {
        /// <summary>
        /// Anything short of an explicit true counts as "not shown yet": missing preferences, a
        /// null flag or false.
        /// </summary>
        public static bool ShouldShowTamperingPopup(this Store.TalvoTiaStore store)
        {
            if (store.TcContextModule.State.Preferences == null)
                return true;

            if (store.TcContextModule.State.Preferences.Value.DidShowTamperingPopup == null)
                return true;

            if (store.TcContextModule.State.Preferences.Value.DidShowTamperingPopup.Value == false)
                return true;

            return false;
        }

        /// <summary>
        /// Texts are looked up through the catalog, so they follow the active locale. The button
        /// title is uppercased after translation.
        /// </summary>
        public static async System.Threading.Tasks.Task<PopupShowAgainCriteria> OpenTamperPopup(this Router router, ICatalog catalog)
        {
            var c = new PopupConfiguration()
            {
                TopImageName = PopupConfiguration.SuccessImageName,
                Title = catalog.GetString("Attenzione"),
                Text = catalog.GetString("Il tuo dispositivo risulta compromesso, proseguendo Veltalix non sarà responsabile delle possibili perdite di dati."),
                IsUnclosableTappingOutside = true,
                ButtonsOrientation = PopupButtonsOrientation.Horizontal,
                PopupTaggingInfo = new PopupTaggingInfo()
                {
                    PageName = ".tamper.",
                    PageSection = ".tamper."
                },
                ButtonsConfigurations = new List<PopupButtonConfiguration>()
                {
                    new PopupButtonConfiguration()
                    {
                        Title = catalog.GetString("Ok ho capito").ToUpper(),
                        Command = null,
                        Type = PopupButtonType.Button,
                        Style = "PrimaryCtaRounded"
                    }
                },
                AskDontShowAgain = true,
            };

            // The type arguments are the component to present, its input type and the result type
            // that is awaited.
            return await router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(c);
        }
    }
}
