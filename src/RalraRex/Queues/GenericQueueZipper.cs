/*
 * A queue of T that holds items in memory up to MAX_BUFFER_SIZE and writes any further items as
 * one JSON line each to a .queue file in the resource directory, optionally compressed, through
 * FileStreamer. The producer calls AddQueueItem and then finishWrite. Only after finishWrite does
 * Pop read lines from the file, and endOfQueue can report the queue as drained. Pop always serves
 * memory items before file items, so order is first-in-first-out within each store but not across
 * them. Dispose(bool) closes both streamers and can delete the file.
 */
using System;
using System.IO;
using System.IO.Compression;
using RalraRex.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalraRex.Queues
{
    /// <summary>
    /// manages a queue that can be used to store large amounts of arbitrary data
    /// i use this for my files queue which grows very large in situations 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GenericQueueZipper<T>
    {
        /// <summary>
        /// Both streamers open the same file path; init is called with true for the writer and
        /// false for the reader.
        /// </summary>
        public FileStreamer zipperWrite;  
        public FileStreamer zipperRead;
        
        private List<T> _buffer;
        private bool compressed;
        private string filePath;
        /// <summary>
        /// Set once any item goes to disk; while false, finishWrite deletes the file because every
        /// item is still in memory.
        /// </summary>
        private bool fileUsed;
        private bool _hasBeenWritten;
        /// <summary>
        /// Counts every added item, whether it went to memory or disk, and is updated with
        /// Interlocked.
        /// </summary>
        public long totalAdded;

        public bool allowFileRead
        {
            get;
            set;
        }

        public bool hasBeenWritten
        {
            get
            {
                return _hasBeenWritten;
            }
            set
            {
                this._hasBeenWritten = value;
            }
        }

        /// <summary>
        /// The 10000 here is overwritten by the constructor's maxBufferSize.
        /// </summary>
        private int MAX_BUFFER_SIZE = 10000;

        /// <param name="queueName">name of queue w/o file extension</param>
        /// <param name="maxBufferSize">extra number of queue items to store in memory before using disk</param>
        public GenericQueueZipper(string queueName, bool useCompression, int maxBufferSize = 10000)
        {
            this.compressed = useCompression;
            this.MAX_BUFFER_SIZE = maxBufferSize;
            _buffer = new List<T>();

            string filePath = SystemInfo.getResourceDir().TrimEnd('\\') + "\\" + queueName + ".queue";
            this.filePath = filePath;

            this.zipperWrite = new FileStreamer(filePath, useCompression);
            this.zipperWrite.init(true, 0);

            this.zipperRead = new FileStreamer(filePath, useCompression);
            this.zipperRead.init(false, 0);
        }

        /// <summary>
        /// Ends writing and enables file reads. If nothing went to disk, it disposes both streamers
        /// and deletes the file. Errors are logged to the CORE log.
        /// </summary>
        public void finishWrite()
        {
            try
            {
                this.zipperWrite.finishWrite();
                this.allowFileRead = true;
                if (!this.fileUsed)
                {
                    try
                    {
                        this.zipperRead.Dispose();
                        this.zipperWrite.Dispose();
                        File.Delete(filePath);
                    }catch(Exception e){Logger.logException(e, Logger.LogFile.CORE);}
                }
            }catch(Exception e){Logger.logException(e, Logger.LogFile.CORE);}
        }

        public void AddQueueItem(T item)
        {
            if(!this._hasBeenWritten)
            {
                this._hasBeenWritten = true;
            }

            // With a limit of 10000, items 1 to 10000 go to the list and item 10001 goes to the
            // file; if Pop has drained the list meanwhile, new items go back to memory.
            if (this._buffer.Count >= MAX_BUFFER_SIZE)
            {
                //use zipper
                lock(zipperWrite)
                {
                    zipperWrite.writeLine(JsonConvert.SerializeObject(item, Newtonsoft.Json.Formatting.None));
                    System.Threading.Interlocked.Increment(ref this.totalAdded);
                }

                if (!this.fileUsed) this.fileUsed = true;
            }
            else
            {
                //use memory
                lock (this._buffer)
                {
                    this._buffer.Add(item);
                    System.Threading.Interlocked.Increment(ref this.totalAdded);
                }
            }
        }

        /// <summary>
        /// Returns default(T) when memory is empty and file reading is not allowed or not used, and
        /// also for an empty line or JSON that fails to parse. Use endOfQueue rather than a default
        /// value to detect the end.
        /// </summary>
        public T Pop()
        {
            lock (this._buffer)
            {
                if (this._buffer.Count > 0)
                {
                    T item = this._buffer[0];
                    this._buffer.RemoveAt(0);
                    return item;
                }
            }

            string json = "";
            if (this.allowFileRead && this.fileUsed)
            {
                lock (this.zipperRead)
                {
                    json = zipperRead.readLine();
                }
            }

            return deserialize(json);
        }

        private T deserialize(string str)
        {
            if (string.IsNullOrEmpty(str)) return default(T);

            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }catch(Exception){}
            return default(T);
        }

        /// <summary>
        /// True only when the reader is at the end of the file, memory is empty and finishWrite has
        /// run; any exception is treated as the end.
        /// </summary>
        public bool endOfQueue()
        {
            try
            {
                return zipperRead.endOfReadStream() && this._buffer.Count == 0 && this.allowFileRead;
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Each dispose and the optional delete are attempted separately, and their errors are
        /// ignored.
        /// </summary>
        public void Dispose(bool delete)
        {
            try
            {
                if (zipperWrite != null)
                {
                    zipperWrite.Dispose();
                }
            }catch(Exception){}

            try
            {
                if (zipperRead != null)
                {
                    zipperRead.Dispose();
                }
            }catch(Exception){}

            if (delete)
            {
                try
                {
                    File.Delete(filePath);
                }catch(Exception){}
            }
        }
    }
}
