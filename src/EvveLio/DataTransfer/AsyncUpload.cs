/*
 * Plain state and result holders for a single asynchronous upload. AsyncUploadProgress carries the
 * running byte counts and derives the remaining bytes and the rate from them.
 * AsyncUploadCompleteResult reports the finished upload's identity, checksum, signature, times,
 * size and whether a delta was sent. AsyncUploadFailedResult names the failed file and whether a
 * delta was tried. Each one carries the caller's userState through unchanged.
 */
using EvveLio.DataTransfer;
using System;
using MellaTix.Utilities;
using EvveLio.Request.RequestObjects;
using System.Runtime.InteropServices;

namespace EvveLio.DataTransfer
{
    [ComVisible(false)]
    public class AsyncUploadProgress
    {
        /// <summary>
        /// Reference point for averageBytesPerSecond, which compares it against DateTime.Now, so it
        /// should be a local-time value.
        /// </summary>
        public DateTime startTime;
        public string filePath;
        public string resourceId;
        public long bytesTotal;
        /// <summary>
        /// Raised by the uploader as data goes out; bytesRemaining and averageBytesPerSecond are
        /// both derived from it.
        /// </summary>
        public long bytesComplete;
        /// <summary>
        /// bytesRemaining = bytesTotal - bytesComplete
        /// </summary>
        public long bytesRemaining 
        {
            get 
            {
                // Computed on each read, so it always reflects the current counters. Example: 1000
                // total and 400 complete gives 600.
                return this.bytesTotal - this.bytesComplete;
            }
        }
        /// <summary>
        /// Set to 0 by the constructor and not touched by this class.
        /// </summary>
        public long totalSeconds;
        /// <summary>
        /// averageBytesPerSecond = bytesComplete / (DateTime.Now - startTime).TotalSeconds
        /// </summary>
        public long averageBytesPerSecond 
        {
            get
            {
                // Measured against the wall clock, so the rate keeps falling while no bytes
                // arrive. Example: 5000 bytes after 2 seconds gives 2500; no time elapsed gives 0.
                double seconds = (DateTime.Now - this.startTime).TotalSeconds;
                return seconds > 0 ? (long)(this.bytesComplete / seconds) : 0; 
            }
        }
        /// <summary>
        /// An opaque value from the caller, passed back untouched so the caller can match a
        /// callback to its request.
        /// </summary>
        public object userState;

        /// <summary>
        /// Both counters start at zero, and the fileSize argument becomes bytesTotal.
        /// </summary>
        public AsyncUploadProgress(DateTime startTime, string filePath, string resourceId, long fileSize, object userState)
        {
            this.startTime = startTime;
            this.filePath = filePath;
            this.resourceId = resourceId;
            this.bytesTotal = fileSize;
            this.bytesComplete = 0;
            this.totalSeconds = 0;
            this.userState = userState;
        }
    }

    [ComVisible(false)]
    public class AsyncUploadCompleteResult
    {
        public string resourceId;
        public string filePath;
        public string checksum;
        public byte[] signature;
        public string sighash;
        public string fileName;
        public long mtime;
        public long ctime;
        public long size;
        public object userState;
        /// <summary>
        /// Filled from the constructor's didNothing argument. When true, the other fields may all
        /// be left at their defaults.
        /// </summary>
        public bool doNothing;
        /// <summary>
        /// True when the upload sent a delta rather than the whole file.
        /// </summary>
        public bool wasDelta;

        public AsyncUploadCompleteResult(string resourceId, string filePath, string checksum, byte[] signature, string sighash, string fileName, long mtime, long ctime, long size, bool wasDelta, bool didNothing, object userState)
        {
            this.filePath = filePath;
            this.resourceId = resourceId;
            this.checksum = checksum;
            this.signature = signature;
            this.sighash = sighash;
            this.fileName = fileName;
            this.mtime = mtime;
            this.ctime = ctime;
            this.size = size;
            this.userState = userState;
            this.wasDelta = wasDelta;
            this.doNothing = didNothing;
        }

        /// <summary>
        /// Builds a result with only the flag set. The strings, signature and userState stay null,
        /// the numbers stay 0 and wasDelta stays false.
        /// </summary>
        public AsyncUploadCompleteResult(bool doNothing)
        {
            this.doNothing = doNothing;
        }
    }

    [ComVisible(false)]
    public class AsyncUploadFailedResult
    {
        public string resourceId;
        public string filePath;
        public object userState;
        /// <summary>
        /// Tells the handler whether the failed attempt was a delta upload.
        /// </summary>
        public bool triedDelta;

        public AsyncUploadFailedResult(string resourceId, string filePath, object userState, bool triedDelta)
        {
            this.resourceId = resourceId;
            this.filePath = filePath;
            this.userState = userState;
            this.triedDelta = triedDelta;
        }
    }

}
