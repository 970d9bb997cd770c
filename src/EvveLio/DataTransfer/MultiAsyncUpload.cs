/*
 * Holds the progress figures and failure result for a group of uploads reported as one. Unlike
 * AsyncUploadProgress, every figure here is a stored field set by the caller, including
 * bytesRemaining and the average rate. userState is passed back unchanged.
 */
using System.Runtime.InteropServices;

namespace EvveLio.DataTransfer
{
    [ComVisible(false)]
    public class MultiAsyncUploadProgress
    {
        public long bytesTotal;
        public long bytesComplete;
        /// <summary>
        /// A plain field, not derived, so it is only correct if the caller keeps it equal to
        /// bytesTotal - bytesComplete.
        /// </summary>
        public long bytesRemaining;
        public long totalSeconds;
        public long averageBytesPerSecond;
        public object userState;

        public MultiAsyncUploadProgress(long bytesTotal, long bytesComplete, long bytesRemaining, long totalSeconds, long averageBytesPerSecond, object userState)
        {
            this.bytesTotal = bytesTotal;
            this.bytesComplete = bytesComplete;
            this.bytesRemaining = bytesRemaining;
            this.totalSeconds = totalSeconds;
            this.averageBytesPerSecond = averageBytesPerSecond;
            this.userState = userState;
        }
    }

    [ComVisible(false)]
    public class MultiAsyncUploadFailedResult
    {
        public object userState;

        public MultiAsyncUploadFailedResult(object userState)
        {
            this.userState = userState;
        }
    }
}
