using System.IO;
using System.Runtime.InteropServices;

namespace VSS
{
	/// <summary>
	/// How a file is read: a stream, the path to read it from, and whether it can be opened in
	/// place by path.
	/// </summary>
	[ComVisibleAttribute(false)]
	public interface IFileAccessor
	{
		Stream getFileStream(string filePath);
		string getFilePath(string filePath);
		bool openNormal(string filePath);
	}
}
