/*
 * Holds the names under which a home tap is reported, used both as an event name and as a funnel
 * name.
 */
namespace TalvoTia.Globals
{
    public static class TalvoTiaConstants
    {
        public static string EventNameHomeTapped => "HomeTapped";
        public static string FunnelNameHomeTapped => "HomeTapped";
    }
}
