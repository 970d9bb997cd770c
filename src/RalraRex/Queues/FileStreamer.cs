using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RalraRex.Queues
{
    /// <summary>
    /// Writes or reads a queue file line by line, gzip-compressed when asked. A writer and a reader
    /// share the file: the reader opens it at its first read, and reads what was written before the
    /// writer's finishWrite.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileStreamer : IDisposable
    {
        private string path;
        private bool gzip;
        private bool forWrite;
        private int offset;
        private bool disposed;
        private StreamWriter writer;
        private StreamReader reader;

        public FileStreamer(string path, bool gzip)
        {
            this.path = path;
            this.gzip = gzip;
        }

        /// <param name="offset">byte position in the file where writing or reading starts</param>
        public void init(bool forWrite, int offset)
        {
            this.forWrite = forWrite;
            this.offset = offset;
            if (forWrite)
            {
                writer = new StreamWriter(open(FileMode.Create, FileAccess.Write, CompressionMode.Compress), new UTF8Encoding(false));
            }
        }

        private Stream open(FileMode mode, FileAccess access, CompressionMode compression)
        {
            FileStream fs = new FileStream(path, mode, access, FileShare.ReadWrite | FileShare.Delete);
            fs.Position = offset;
            return gzip ? (Stream)new GZipStream(fs, compression) : fs;
        }

        public void writeLine(string line)
        {
            writer.WriteLine(line);
        }

        public void finishWrite()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }

        private bool openReader()
        {
            if (reader == null && !disposed && !forWrite && File.Exists(path))
            {
                reader = new StreamReader(open(FileMode.Open, FileAccess.Read, CompressionMode.Decompress), Encoding.UTF8);
            }
            return reader != null;
        }

        /// <returns>the next line, or "" at the end</returns>
        public string readLine()
        {
            return openReader() ? reader.ReadLine() ?? "" : "";
        }

        public bool endOfReadStream()
        {
            return !openReader() || reader.EndOfStream;
        }

        public void Dispose()
        {
            disposed = true;
            finishWrite();
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
    }
}
