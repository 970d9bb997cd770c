namespace RalraRex.DatabaseV2
{
    /// <summary>
    /// The program's databases, one per DBUtils.get*DBPath().
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum DB
    {
        settings,
        file_cache,
        backup_conf,
        queues,
        sig_cache
    }
}
