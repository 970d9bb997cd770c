using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Asks whether the server already holds the data of each key ("checksum.sighash").
    /// </summary>
    [ComVisible(false)]
    public class FileDatacheckRequest : RequestParams<FileDataCheckResponse>
    {
        internal override string endPoint { get { return "file/datacheck"; } }
        public List<string> datakeys { get; set; }

        public FileDatacheckRequest(List<string> datakeys)
        {
            this.datakeys = datakeys;
        }
    }

    [ComVisible(false)]
    public class FileDataCheckResponse
    {
        public List<FileDataCheckResponseItem> check_results { get; set; }
    }

    [ComVisible(false)]
    public class FileDataCheckResponseItem
    {
        public string datakey { get; set; }
        public bool found { get; set; }
    }
}
