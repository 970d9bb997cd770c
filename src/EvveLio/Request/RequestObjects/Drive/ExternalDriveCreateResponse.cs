/*
 * Response type holding the numeric drive_id as a long.
 */
namespace EvveLio.Request.RequestObjects.Drive
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalDriveCreateResponse
    {
        public long drive_id { get; set; }
    }
}
