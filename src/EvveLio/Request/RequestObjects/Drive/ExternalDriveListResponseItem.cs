/*
 * One drive entry in the list response: unique id, name and a licenced flag.
 */
namespace EvveLio.Request.RequestObjects.Drive
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalDriveListResponseItem
    {
        public string unique_id { get; set; }

        public string name { get; set; }

        public bool licenced { get; set; }
    }
}
