namespace Veltalix.Forms.Model
{
    /// <summary>
    /// What a control shows. Several names mean the same state; Idle, Loading and Destroyed also
    /// stop, resume and destroy a control's shimmer.
    /// </summary>
    public enum ControlState
    {
        None,
        Loading,
        Success,
        Empty,
        Error,
        Idle,
        Destroyed,
        Placeholder,

        Default = None,
        Loaded = Success,
        Ok = Success,
        Presented = Success,
        Done = Success,
        NoData = Empty
    }
}
