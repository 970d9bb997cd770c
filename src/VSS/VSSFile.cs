/*
 * Provides two IFileAccessor implementations. VSSFile forwards each call to VSSFileAccessor or
 * MyVSS, while StandardFile works on the given path directly, so callers choose an access route by
 * picking one.
 */
using System.Runtime.InteropServices;
using System.IO;

namespace VSS
{
	[ComVisibleAttribute(false)]
	public class VSSFile : IFileAccessor
	{
		public Stream getFileStream(string filePath)
		{
			return VSSFileAccessor.getFileStream(filePath);
		}

		public string getFilePath(string filePath)
		{
			return VSSFileAccessor.getFilePath(filePath);
		}

		public bool openNormal(string filePath)
		{
			return MyVSS.CanOpenFileNormaly(filePath);
		}
	}

	[ComVisibleAttribute(false)]
	public class StandardFile : IFileAccessor
	{

		public Stream getFileStream(string filePath)
		{ 
			// Opens the file read-only with the default share mode, and the caller must dispose
			// the returned stream.
			return new FileStream(filePath, FileMode.Open, FileAccess.Read);
		}

		public string getFilePath(string filePath)
		{
			return filePath;
		}

		public bool openNormal(string filePath)
		{
			// Reports true for every path.
			return true;
		}
	}
}
