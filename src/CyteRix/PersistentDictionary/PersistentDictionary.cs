using System.IO;
using BplusDotNet;
using RalraRex.Database;

namespace CyteRix.PersistentDictionary
{
    /// <summary>
    /// Named string dictionaries kept on disk beside the databases.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PersistentDictionary
    {
        /// <param name="reset">start the dictionary empty</param>
        public static BplusTree initializeDictionary(string name, bool reset)
        {
            Directory.CreateDirectory(DBUtils.getDBDir());
            return new BplusTree(Path.Combine(DBUtils.getDBDir(), name + ".bpt"), reset);
        }
    }
}
