/*
 * Empty response type; it declares no members.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SendDeviceRestoreStatsResponse
    {
    }
}
