namespace VueSharp
{
    /// <summary>
    /// What a component shows: a page or a view that the router places on screen.
    /// </summary>
    public interface Presenter
    {
    }

}
