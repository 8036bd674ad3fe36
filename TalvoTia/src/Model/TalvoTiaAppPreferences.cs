/*
 * Immutable app-wide preferences holding one nullable flag about the tampering popup, where null
 * stays distinct from false; WithDidShowTamperingPopup returns a new value rather than changing
 * this one.
 */
using Veltalix.Model.Core;
using TalvoTia.Store;

namespace TalvoTia.Model
{
	public readonly struct TalvoTiaAppPreferences : TamperingPreferences
    {
		public bool? DidShowTamperingPopup { get; }

        public TalvoTiaAppPreferences(bool? didShowTamperingPopup)
        {
            DidShowTamperingPopup = didShowTamperingPopup;
        }

        public TalvoTiaAppPreferences WithDidShowTamperingPopup(bool? didShowTamperingPopup) =>
                    new TalvoTiaAppPreferences(didShowTamperingPopup);
    }
}
