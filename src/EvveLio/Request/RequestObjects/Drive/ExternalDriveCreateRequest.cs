/*
 * Request to the "drive/create" endpoint carrying a drive's unique id, name, model, partition
 * count and capacity, typed to an ExternalDriveCreateResponse.
 */
namespace EvveLio.Request.RequestObjects.Drive
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalDriveCreateRequest : RequestParams<ExternalDriveCreateResponse>
    {
        #region Overrides

        // target API url
        internal override string endPoint
        {
            get { return "drive/create"; }
        }

        public string unique_id { get; set; }

        public string name { get; set; }

        public string model { get; set; }

        public int partitions { get; set; }

        /// <summary>
        /// A long, so values beyond the int range fit.
        /// </summary>
        public long capacity { get; set; }

        #endregion
    }
}
