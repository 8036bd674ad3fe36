/*
 * A popup component that makes its own presenter, gives that presenter the outside-tap and close
 * handlers during configuration, and answers tagging queries from the popup's tagging info.
 * CreatePresenter supplies the TalvoTiaPopupPresenter that Configure later reaches through the
 * typed property, so configuration depends on that presenter already being in place.
 */
namespace TalvoTia
{
    using System;
    using System.Threading.Tasks;
    using Veltalix.Forms;
    using Veltalix.Forms.Model;
    using Veltalix.Forms.Model.Core;
    using global::TalvoTia.Ux;
    using VueSharp;

    public class TalvoTiaPopupComponent : PopupComponent, Taggable
    {
        #region Public properties
        #endregion Public properties

        #region Public methods
        #endregion Public methods

        #region Protected properties

        /// <summary>
        /// Null when the presenter is not a TalvoTiaPopupPresenter; this component always creates
        /// one, so the cast only fails if CreatePresenter is overridden.
        /// </summary>
        protected TalvoTiaPopupPresenter TalvoTiaPopupPresenter
        {
            get { return Presenter as TalvoTiaPopupPresenter; }
        }

        #endregion Protected properties

        #region Protected methods

        protected override Task Configure(PopupConfiguration state)
        {
            // The handlers are passed before base configuration runs; if the typed property yields
            // null, this call throws NullReferenceException.
            this.TalvoTiaPopupPresenter.Configure(
                this.HandleTappedOutside,
                this.HandleClosePopup);

            return base.Configure(state);
        }

        protected override Presenter CreatePresenter()
        {
            return new TalvoTiaPopupPresenter();
        }

        #endregion Protected methods

        #region Private methods

        #endregion Private methods

        #region Taggable Implementation

        /// <summary>
        /// Returns null when no tagging info is set or the definition is neither kind; for example,
        /// a TaggingPageSection definition yields a string variable holding the info's PageSection.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;

            if (this.PopupTaggingInfo.HasValue)
            {
                if (taggingVariableDefinition is TaggingPageName)
                    tagData = new TaggingVariable<String>(taggingVariableDefinition, this.PopupTaggingInfo.Value.PageName);
                else if (taggingVariableDefinition is TaggingPageSection)
                    tagData = new TaggingVariable<String>(taggingVariableDefinition, this.PopupTaggingInfo.Value.PageSection);
            }

            return tagData;
        }                                

        #endregion
    }
}
