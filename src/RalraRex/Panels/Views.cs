namespace RalraRex.Panels
{
    /// <summary>
    /// What DragDropPanel shows: the drop hint, the drop hint under a drag, or the run's progress.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum Views
    {
        INITIAL,
        INITIAL_HOVER,
        DROPPED
    }
}
