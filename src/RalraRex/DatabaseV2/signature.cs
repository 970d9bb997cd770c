namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class signature : StackBase
    {
        public string resourceId;
        public string hash = "";
        public byte[] sig;
        public string sigHash = "";

        public signature()
            : base()
        {
            // Rows are matched on resourceId, the primary key of the signature table.
            this.SB_Where = "resourceId = @resourceId";
        }
    }
}
