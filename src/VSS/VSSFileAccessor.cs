using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace VSS
{
	/// <summary>
	/// Snapshot-backed file access. No volume shadow copy service runs here, so no snapshot is ever
	/// taken: every path and stream is that of the live file.
	/// </summary>
	[ComVisibleAttribute(false)]
	public static class VSSFileAccessor
	{
		private static readonly ManualResetEvent _startingDone = new ManualResetEvent(true);

		/// <summary>
		/// Set once a snapshot start has finished (here at once).
		/// </summary>
		public static WaitHandle startingDone { get { return _startingDone; } }

		public static void startSnapshotAsync(List<string> drives)
		{
			_startingDone.Set();
		}

		public static void stopSnapshotAsync()
		{
		}

		/// <summary>
		/// Opened for reading while other processes may still write to the live file.
		/// </summary>
		public static Stream getFileStream(string filePath)
		{
			return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public static string getFilePath(string filePath)
		{
			return filePath;
		}
	}

	[ComVisibleAttribute(false)]
	public static class MyVSS
	{
		/// <summary>
		/// True when the file opens for reading by path as a plain reader would (sharing reads
		/// only); false when another process holds it for writing.
		/// </summary>
		public static bool CanOpenFileNormaly(string filePath)
		{
			try
			{
				using (new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return true;
				}
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}
}
