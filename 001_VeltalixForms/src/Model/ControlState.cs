namespace Veltalix.Forms.Model
{
    /// <summary>
    /// What a control shows. Several names mean the same state; the loading steps (stop, resume,
    /// destroy) drive a control's shimmer and show its content.
    /// </summary>
    public enum ControlState
    {
        None,
        Loading,
        Success,
        Empty,
        Error,
        Idle,
        StopLoading,
        DestroyLoading,
        Placeholder,

        Default = None,
        ResumeLoading = Loading,
        Loaded = Success,
        Ok = Success,
        Presented = Success,
        Done = Success,
        NoData = Empty,
        Destroyed = DestroyLoading
    }
}
