/*
 * Carries the id of the chosen tab and an optional state object; the one-argument constructor
 * leaves State null.
 */
namespace Veltalix.Forms.ViewModel
{
    public class TabSelectEventArgs
    {
        public string TabId { get; set; }
        public object State { get; set; }

        public TabSelectEventArgs(string tabId) =>
            TabId = tabId;

        public TabSelectEventArgs(string tabId, object state)
        {
            TabId = tabId;
            State= state;
        }
    }
}
