/*
 * Base for overlay presenters that take a popup configuration and report show-again choices.
 */
using System;

namespace Veltalix.Forms
{
    public abstract class PopupPresenter : OverlayPresenter
    {
        public abstract void Initialize(PopupConfiguration configuration, Action<PopupShowAgainCriteria> onShowAgainChoiceChange);
    }
}
