/*
 * Lists the two permission kinds: notifications and position.
 */
namespace TalvoTia.Vue
{
    public enum PermissionType
    {
        Notification,
        Position
    }
}
