namespace RalraRex.Models
{
    /// <summary>
    /// The tick state of a folder, in the order of the tree's state images.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum CheckState
    {
        CHECKED = 0,
        INTERMEDIATE = 1,
        UNCHECKED = 2
    }
}
