/*
 * Holds two small database helpers. includeFile is a StackBase row keyed by id that carries a file
 * path. CommonQueries.getSigHash reads a resource's signature hash from the signature cache
 * database.
 */
using System.Runtime.InteropServices;
using RalraRex.Database;
using RalraRex.RemoteData.FileManagement;
using RalraRex.Utilities;
using EvveLio.Request.RequestObjects;
using MellaTix;
using MellaTix.Utilities;

namespace RalraRex.DatabaseV2
{
    [ComVisible(false)]
    public class includeFile : StackBase
    {
        public long id;
        public string filePath = "";

        public includeFile() : base()
        {
            // Rows of this type are selected by the @id parameter, which the id field supplies.
            SB_Where = "id = @id";
        }

        public void Populate(string filePath)
        {
            this.filePath = filePath;
        }
    }

    class CommonQueries
    {
        public static string getSigHash(long resourceId)
        {
            var dc = new DataController(DBUtils.getSigCacheDBPath(), DB.sig_cache);
            var query = "SELECT sighash FROM signature WHERE resourceId ='" + resourceId + "'";
            string temp;
            // The controller is disposed in finally, so the database is released even when GetOne
            // throws. Both a missing row and a NULL value make the method return "".
            try
            {
                // No row gives null, and a NULL sighash gives "".
                temp = dc.GetOne(query)?.ToString();
            }
            finally
            {
                dc.Dispose();
            }
            if (temp != null)
            {
                return (string)temp;
            }
            return "";
        }
    }
}
