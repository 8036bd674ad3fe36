/*
 * Lists the four paging states of an infinitely scrolling list.
 */
namespace TalvoTia.Ux
{
    public enum InfiniteScrollingState
    {
        Disabled,
        CanLoadMore,
        NotLoadMore,
        OutOfStock
    }
}
