/*
 * Chooses the file accessor for a dataset: VSSFile for backup, and StandardFile for sync or any
 * other value.
 */
using EvveLio;
using System.Runtime.InteropServices;
using EvveLio.Request.RequestObjects;

namespace VSS
{
    [ComVisible(false)]
    public class FileAccessorFactory
    {
        public static IFileAccessor getFileAccessor(DataSet dataset)
        {
            switch (dataset)
            {
                case DataSet.backup:
                    return new VSSFile();
                case DataSet.sync:
                    return new StandardFile();
                default:
                    return new StandardFile();
            }
        }
    }
}
