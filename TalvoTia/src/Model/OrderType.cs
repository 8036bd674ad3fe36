/*
 * Lists the two sort orders: by distance or by name.
 */
namespace TalvoTia.Model
{
    public enum OrderType
    {
        distance,
        name
    }
}
