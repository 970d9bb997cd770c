using RalraRex.Database;
using RalraRex.Sync;

namespace RalraRex.DatabaseV2
{
    /// <summary>
    /// Holds one pending outgoing action as an object whose fields match the columns of the
    /// outAction queue table.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class outAction : StackBase
    {
        public long initiatedBy;
        public ActionType actionType;
        public string resourceId;
        public EvveLio.Request.RequestObjects.ResourceType resourceType;
        public string oldPath = "";
        public string newPath = "";

        public outAction()
        {
            // Sets the inherited selection clause so a row is matched by its newPath through the
            // @newPath parameter.
            SB_Where = "newPath = @newPath";
        }

        /// <summary>
        /// Overwrites all six fields at once; nothing is validated here.
        /// </summary>
        public void Populate(long initiatedBy, ActionType actionType, string resourceId, EvveLio.Request.RequestObjects.ResourceType resourceType, string oldPath, string newPath)
        {
            this.initiatedBy = initiatedBy;
            this.actionType = actionType;
            this.resourceId = resourceId;
            this.resourceType = resourceType;
            this.oldPath = oldPath;
            this.newPath = newPath;
        }
    }
}
