/*
 * One result entry: a datakey string with an OperationResult and an Error value.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UploadCompleteGoogleResponseItem
    {
        public string datakey { get; set; }

        public OperationResult operation_result { get; set; }

        public Error error { get; set; }
    }
}
