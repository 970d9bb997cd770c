/*
 * Appends timestamped messages and exception dumps to per-category log files in a log folder
 * beside the executing assembly, one file for each LogFile value. Both write methods first check
 * the static debugMode switch and the category filter. They then get the path from getLogFilePath,
 * which creates the folder if it is missing and rotates an oversized file to a _prev copy before
 * each write. Errors while opening, rotating or writing the file are swallowed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MellaTix.Utilities
{
	[ComVisibleAttribute(false)]
	public class LoggerM
	{
		// True for logging operation
		// False to disable so no overhead. Used for releasing purpose
		public static bool debugMode = true;

        // MAX Size 5M
        private const long MAX_LOGFILE_SIZE = 5 * 1024 * 1024;

		/// <summary>
		/// Each member's name becomes a file name: UPLOADER writes to log\UPLOADER.log and rotates
		/// into log\UPLOADER_prev.log.
		/// </summary>
		public enum LogFile
		{
			COLLECTION_QUERIES,
			STACK_BASE,
			APPLICATION,
			STANDARD_QUERIES,
			SIGNUP_WIZ,
			SERVICE,
			INDEXER,
			FILE_MANAGEMENT,
			UPDATER,
			RESOURCE_LIMITS,
			QUEUE_MARSHALL,
			BACKUP,
			SETTINGS,
			CLIENT,
			REQUEST,
			CORE,
			PROGRESS,
			PUSH,
			APP_CRASH,
			REMOTING,
            UPLOADER,
            DOWNLOADER,
            SIGNUP_WIZ_CRASH,
            SERVER_DECODE_LOG,
            SYNC,
            DEBUG_INFO,
            DRAG_DROP,
            KEYCACHE
		};

		public static void logException(Exception ex, LogFile source)
		{
			if (!debugMode) return;
			if (isFilteredType(source)) return;

			StringBuilder builder = new StringBuilder();

			// The header timestamp uses the format dd-MM-yyyy HH:mm:ss:ffff, which ends in four
			// fraction-of-second digits.
			builder.AppendLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss:ffff") +
				">>--------------EXCEPTION--------------")
				   .AppendLine(ex.ToString())
				   .AppendLine(ex.Message)
				   .AppendLine(ex.StackTrace);

			// Walks the InnerException chain from the outermost exception inward, appending each
			// level's text, so every nested cause is printed in order.
			while (ex.InnerException != null)
			{
				ex = ex.InnerException;

				builder.AppendLine(ex.ToString())
					   .AppendLine(ex.Message)
					   .AppendLine(ex.StackTrace);
			}

			builder.AppendLine(source.ToString() + "<<--------------------------------------");
			try
			{
				// OpenOrCreate followed by moving Position to Length appends to the file.
				// FileShare.ReadWrite lets other handles keep reading or writing the same file
				// while it is open.
				using (var fs = new FileStream(getLogFilePath(source), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					fs.Position = fs.Length;
					using (TextWriter tw = new StreamWriter(fs))
					{
						tw.WriteLine(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public static void logMessage(string message, LogFile source)
		{
			if (!debugMode) return;
			if (isFilteredType(source)) return;
			try
			{
				using (var fs = new FileStream(getLogFilePath(source), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
				{
					fs.Position = fs.Length;
					using (TextWriter tw = new StreamWriter(fs))
					{
						tw.WriteLine(String.Format("{0:dd-MM-yyyy HH:mm:ss:ffff} - {1}", DateTime.Now, message));
					}
				}
			}
			catch (Exception)
			{ 
			}

		}

		/// <summary>
		/// Returns false for every category, so no source is skipped.
		/// </summary>
		private static bool isFilteredType(LogFile source)
		{
		    return false;
		}

        private static string getLogFilePath(LogFile source)
        {
            // Builds the assembly folder plus \log\ plus the enum name, without an extension yet.
            String path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\log\\" + source;
            string extension = ".log";
            string curPath = path + extension;

            // Also save last 5M in _prev file
            string prevPath = path + "_prev" + extension;

            if (!Directory.Exists(Path.GetDirectoryName(curPath)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(curPath));
                }
                catch (Exception)
                {
                }
            }

            if (File.Exists(curPath))
            {
                // Rotate the log
                try
                {
                    var fileInfo = new FileInfo(curPath);
                    // Rotation happens only above 5 * 1024 * 1024 = 5,242,880 bytes. The old _prev
                    // file is deleted first because File.Move throws if the destination already
                    // exists. This leaves at most two files per category.
                    if (fileInfo.Length > MAX_LOGFILE_SIZE)
                    {
                        if (File.Exists(prevPath))
                        {
                            File.Delete(prevPath);
                        }
                        File.Move(curPath, prevPath);
                    }
                }
                catch (Exception)
                {
                    // Do not log anywhere, we can spin forever.
                }
            }

            // The same path is returned whether or not directory creation or rotation succeeded,
            // and a failure there surfaces only as a swallowed exception in the caller's write.
            return curPath;
        }
	}
}
