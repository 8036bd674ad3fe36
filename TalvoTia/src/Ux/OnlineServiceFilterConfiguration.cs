namespace TalvoTia.Ux
{
    /// <summary>
    /// The filters of the online services list: the text searched for in the services' names.
    /// </summary>
    public readonly struct OnlineServiceFilterConfiguration
    {
        public string Name { get; }

        public OnlineServiceFilterConfiguration(string name)
        {
            Name = name;
        }
    }
}
