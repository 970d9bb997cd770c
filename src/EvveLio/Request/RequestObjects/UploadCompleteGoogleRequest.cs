/*
 * Request sent to "upload/gcomplete" that carries the list of finished uploads. The response type
 * is fixed by the generic argument.
 */
using EvveLio.DataTransfer;
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UploadCompleteGoogleRequest : RequestParams<UploadCompleteGoogleResponse>
    {
        internal override string endPoint
        {
            get { return "upload/gcomplete"; }
        }

        public List<UploadCompleteGoogleRequestItem> uploads { get; set; }

        public UploadCompleteGoogleRequest(List<UploadCompleteGoogleRequestItem> uploads)
        {
            // The list is stored by reference, so later changes the caller makes to it appear in
            // the request.
            this.uploads = uploads;
        }
    }
}
