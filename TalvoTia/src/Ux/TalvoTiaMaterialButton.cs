using Xamarin.Forms;

namespace TalvoTia.Ux
{
	/// <summary>
	/// Empty subclass; all behaviour comes from the Veltalix.Forms MaterialButton base.
	/// </summary>
	public class TalvoTiaMaterialButton : Veltalix.Forms.MaterialButton
	{
		public TalvoTiaMaterialButton()
		{
		}
	}
}
