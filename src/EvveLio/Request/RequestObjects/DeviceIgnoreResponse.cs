/*
 * Response type holding a string array named resource_ids.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DeviceIgnoreResponse
    {
        public string[] resource_ids { get; set; }
    }
}
