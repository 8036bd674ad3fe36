namespace TalvoTia.Ux
{
    /// <summary>
    /// Direction of the latest scroll step of a list.
    /// </summary>
    public enum ScrollDirection
    {
        None,
        Up,
        Down
    }
}
