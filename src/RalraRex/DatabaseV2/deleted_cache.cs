/*
 * Row recording a deleted resource and its server time, handled through StackBase, with rows
 * matched on resourceId via SB_Where.
 */
using RalraRex.Utilities;

namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class deleted_cache : StackBase
    {
        public string resourceId;
        public double servertime;

        public deleted_cache()
            : base()
        {
            this.SB_Where = "resourceId = @resourceId";
        }

        public void populate(string resourceId, double servertime)
        {
            this.resourceId = resourceId;
            this.servertime = servertime;
        }
    }
}
