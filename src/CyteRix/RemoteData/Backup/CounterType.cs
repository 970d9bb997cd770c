/*
 * Six named values of a counter category used in the backup namespace.
 */
namespace CyteRix.RemoteData.Backup
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum CounterType
    {
        VIDEO,
        MUSIC,
        PHOTOS,
        FILEMAX5,
        OTHER,
        DOCUMENTS
    }
}
