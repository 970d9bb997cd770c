/*
 * Five lowercase names of upgrade kinds used in the push namespace.
 */
namespace RalraRex.Push
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum UpgradeType
    {
        network,
        video,
        filemax5,
        external,
        upsell
    }
}
