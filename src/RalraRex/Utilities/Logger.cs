namespace RalraRex.Utilities
{
    /// <summary>
    /// The program's logger under the name most of its files use: LoggerM itself.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Logger : MellaTix.Utilities.LoggerM
    {
    }
}
