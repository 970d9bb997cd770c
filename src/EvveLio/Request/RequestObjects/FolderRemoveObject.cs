/*
 * Request and response shapes for removing folders at the folder/remove endpoint. The request
 * carries a data set, a flag asking for a sync event and the resource ids of the folders. The
 * response lists each folder's result, error and server time, and says whether the sync event was
 * registered.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
	[ComVisible(false)]
	public class FolderRemoveRequest : RequestParams<FolderRemoveResponse>
	{
		override internal string endPoint
		{
			get { return "folder/remove"; }
		}

		public DataSet dataset { get; set; }
		public bool register_sync { get; set; }
		/// <summary>
		/// One item per folder, each naming the folder by its resource id.
		/// </summary>
		public List<FolderRemoveRequestItem> folders { get; set; }

		public FolderRemoveRequest(DataSet dataset, bool registerSync, List<FolderRemoveRequestItem> folders)
		{
			this.folders = folders;
			this.dataset = dataset;
			this.register_sync = registerSync;
		}
	}

	[ComVisible(false)]
	public class FolderRemoveRequestItem
	{
		public string resource_id { get; set; }

		public FolderRemoveRequestItem(string resourceId)
		{
			this.resource_id = resourceId;
		}
	}

	[ComVisible(false)]
	public class FolderRemoveResponse
	{
		public List<FolderRemoveResponseItem> folders { get; set; }
		public bool sync_event_registered { get; set; }
	}

	[ComVisible(false)]
	public class FolderRemoveResponseItem
	{
		public string resource_id { get; set; }
		/// <summary>
		/// Each folder has its own result, so one call can succeed for some folders and fail for
		/// others.
		/// </summary>
		public OperationResult operation_result { get; set; }
		public Error error { get; set; }
		public long servertime { get; set; }
	}
}
