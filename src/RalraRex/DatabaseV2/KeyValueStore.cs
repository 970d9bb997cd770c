/*
 * Holds a single key and value pair, with a where clause text that matches rows through an @Key
 * parameter.
 */
using System.Runtime.InteropServices;
using RalraRex.Utilities;

namespace RalraRex.DatabaseV2
{
    [ComVisibleAttribute(false)]
    public class KeyValueStore : StackBase
    {
        public string Key = "";
        public string Value = "";

        public KeyValueStore()
        {
            SB_Where = "Key = @Key";
        }

        /// <summary>
        /// Sets both fields together and does no validation.
        /// </summary>
        public void Populate(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }
    }
}
