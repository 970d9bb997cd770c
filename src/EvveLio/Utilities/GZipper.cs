/*
 * Compresses a string to base64 text and back. Zip encodes the text as UTF-8, compresses it with
 * raw Deflate and returns base64. base64DecodeAndGZUncompress reverses those steps. Despite the
 * names, DeflateStream is used both ways, so there is no gzip header, and the two methods only
 * pair with each other. Zip logs and returns an empty string on failure, while the reverse method
 * lets exceptions through.
 */
using System;
using System.Text;
using System.IO.Compression;
using System.IO;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Utilities
{
    [ComVisible(false)]
    public class GZipper
    {
        /// <summary>
        /// A null text makes GetBytes throw, which is logged and gives an empty string.
        /// </summary>
        public static string Zip(string text)
        {
            // Convert the string into an array of Unicode bytes.
            byte[] array;
            try
            {
                array = Encoding.UTF8.GetBytes(text);
            }
            catch (Exception e)
            {
                LoggerM.logMessage("gzip string failed", LoggerM.LogFile.CORE);
                return "";
            }
            
            try
            {
                var memoryStream = new MemoryStream();
                // leaveOpen is true so the memory stream stays readable after the Deflate stream
                // is disposed. The dispose flushes the final compressed block.
                using (var gzip = new DeflateStream(memoryStream, CompressionMode.Compress, true))
                {
                    gzip.Write(array, 0, array.Length);
                }
                // Rewinds so the read below starts at the first compressed byte.
                memoryStream.Position = 0;

                var compressedData = new byte[memoryStream.Length];
                memoryStream.Read(compressedData, 0, compressedData.Length);

                return Convert.ToBase64String(compressedData);
            }
			catch (Exception e)
            {
                LoggerM.logMessage("gzip stream failed to compress string", LoggerM.LogFile.CORE);
                return "";
            }
        }

        /// <summary>
        /// Invalid base64 throws FormatException and corrupt data throws from the Deflate stream;
        /// neither is caught here.
        /// </summary>
        public static string base64DecodeAndGZUncompress(string text)
        {
            var gzBuffer = Convert.FromBase64String(text);
            using (var memoryStream = new MemoryStream(gzBuffer))
            {
                using (var gzStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
                {
                    using (var streamReader = new StreamReader(gzStream))
                    {
                        var result = streamReader.ReadToEnd();

                        return result;
                    }
                }
            }
        }
    }
}
