namespace RalraRex.DatabaseV2
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class settings : StackBase
    {
        public string key;
        public string value = "";

        public settings()
            : base()
        {
            // Rows are matched on key, the primary key of the settings table.
            this.SB_Where = "key = @key";
        }

        public void Populate(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
