using RalraRex.DatabaseV2;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace RalraRex.DatabaseV2 {
    /// <summary>
    /// Backup File Model
    /// </summary>
	[ComVisible(false)]
	public class down : StackBase
	{
        /// <summary>
        /// Googles resource id
        /// </summary>
        public string resourceId;

        /// <summary>
        /// Name of the resource at google
        /// </summary>
        public string name = "";

        /// <summary>
        /// Size of the resource in bytes
        /// </summary>
        public long size;

        /// <summary>
        /// Checksum of the resource stored on google.
        /// If it's not on google it should be blank.
        /// This is to make sure local bits and google bits are equal.
        /// </summary>
        public string checksum = "";

        /// <summary>
        /// Parent directory resource ID.
        /// </summary>
        public string parentResourceId;

        /// <summary>
        /// The latest modified time. Down uses the mtime not the btime. 
        /// This is the last modified time of the resource.
        /// </summary>
        public double mtime;

        /// <summary>
        /// Constructor.
        /// Sets the where clause.
        /// </summary>
        public down()
        {
            // StackBase uses the class name as the table and each public field as a column, so
            // renaming either changes the SQL. @resourceId is bound from the resourceId field,
            // which must be set before Load, Save or Update.
            SB_Where = "resourceId = @resourceId";
		}

        /// <summary>
        /// Generic populator.
        /// </summary>
        /// <param name="resourceId">Google resource ID</param>
        /// <param name="size">Size of the resource in bytes</param>
        /// <param name="parentResourceId">Parent resource ID on Google</param>
        /// <param name="name">Name of the resource </param>
        /// <param name="checksum">Google checksum</param>
        /// <param name="mtime">Last modified</param>
        public void Populate(string resourceId, long size, string parentResourceId, string name, string checksum, double mtime)
        {
            // Sets every stored field, so a null name or checksum replaces their empty-string
            // defaults.
            this.resourceId = resourceId;
            this.size = size;
            this.parentResourceId = parentResourceId;
            this.name = name;
            this.checksum = checksum;
            this.mtime = mtime;
        }
	}
}
