/*
 * Stored directory-exclusion entry; rows are matched on id, while Populate sets only dirPath.
 */
using RalraRex.Utilities;
using Newtonsoft.Json;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class excludeDir : StackBase
    {
        public long id;
        public string dirPath = "";

        public excludeDir()
            : base()
        {
            this.SB_Where = "id = @id";
        }

        public void Populate(string dirPath)
        {
            this.dirPath = dirPath;
        }
    }
}
