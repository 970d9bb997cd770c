using System;
using System.Runtime.InteropServices;
using EvveLio.Request.RequestObjects;
using RalraRex.DatabaseV2;
using RalraRex.Utilities;

namespace RalraRex.RemoteData.FileManagement
{
    /// <summary>
    /// Looks up files of a data set in the local file journal.
    /// </summary>
    [ComVisible(false)]
    public class FileManagement : IDisposable
    {
        private ALTANIXClient _client;
        private DataController _journal;

        public FileManagement(DataSet dataSet)
        {
            _client = new ALTANIXClient(SystemInfo.getResourceDir(), dataSet, false);
            _journal = StandardQueries.getControllerFromType(DB.file_cache);
        }

        /// <summary>
        /// The resource id the journal holds for a local file, or null when it holds none.
        /// </summary>
        public string getResourceIdByPath(string path)
        {
            using (var cmd = _journal.GetEmptyCommand())
            {
                cmd.CommandText = "SELECT resourceId FROM file_journal WHERE path || fileName = @path";
                cmd.Parameters.AddWithValue("@path", _client.PathUtils.convertToRemotePath(path));
                return cmd.ExecuteScalar() as string;
            }
        }

        public void Dispose()
        {
            _journal.Dispose();
            _client.Dispose();
        }
    }
}
