/*
 * Response holding a list of ExternalDriveListResponseItem entries and a long max_external value.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.Drive
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExternalDriveListResponse
    {
        public List<ExternalDriveListResponseItem> drives { get; set; }

        public long max_external { get; set; }
    }
}
