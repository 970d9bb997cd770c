/*
 * Request to the "drive/list" endpoint with no fields of its own, typed to an
 * ExternalDriveListResponse.
 */
namespace EvveLio.Request.RequestObjects.Drive
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalDriveListRequest : RequestParams<ExternalDriveListResponse>
    {
        #region Overrides

        // target API url
        internal override string endPoint
        {
            get { return "drive/list"; }
        }

        #endregion
    }
}
