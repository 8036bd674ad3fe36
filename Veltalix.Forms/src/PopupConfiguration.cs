/*
 * Describes one popup for PopupComponent: top image, title, text or custom subtitle view, buttons
 * and their orientation, colors, closing behavior, animation, an optional force-close source and
 * tagging details.
 */
using System;
using System.Collections.Generic;
using Veltalix.Forms.Core;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// Page and payment details that PopupComponent copies into its PopupTaggingInfo.
    /// </summary>
    public struct PopupTaggingInfo
    {
        public String PageName { get; set; }
        public String PageSection { get; set; }
        public String PageTitle { get; set; }
        public String PageType { get; set; }
        public Decimal PaymentTotalAmount { get; set; }
        public String TransactionMerchantId { get; set; }
    }

    public class PopupConfiguration
    {
        /// <summary>
        /// Image names shared by all popups; only the loader name carries a file extension.
        /// </summary>
        public static String SuccessPaymentName = "icon_popup_success_payment";
        public static String SuccessImageName = "icon_popup_success";
        public static String FailureImageName = "icon_popup_failure";
        public static String LoaderImageName = "icon_popup_loader.gif";
        public String TopImageName { get; set; }
        public String Title { get; set; }
        public View SubtitleCustomContent { get; set; }
        public String Text { get; set; }
        public List<PopupButtonConfiguration> ButtonsConfigurations { get; set; }
        public PopupButtonsOrientation ButtonsOrientation { get; set; }
        public Color BackgroundColor { get; set; }
        public Boolean IsUnclosableTappingOutside { get; set; }
        public Action OnCloseAction { get; set; }
        public Color TextColor { get; set; }
        public Boolean AskDontShowAgain { get; set; }
        /// <summary>
        /// Animation stays off unless set.
        /// </summary>
        public Boolean MustAnimate { get; set; } = false;
        /// <summary>
        /// PopupComponent listens to this sink's ForceCloseRaised to close the popup.
        /// </summary>
        public SinkComponent SinkComponent { get; set; }
        public PopupTaggingInfo PopupTaggingInfo { get; set; }
    }
}
