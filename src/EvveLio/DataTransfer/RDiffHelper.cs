/*
 * Wraps the SharpRSync streaming helper to build rsync-style signatures and deltas and to apply
 * patches, reading source files through an IFileAccessor. The signature and delta methods write to
 * a random temporary file name or to memory. They hand the output back through out parameters only
 * when the helper reports success, and otherwise leave "" or null. Finfo gathers a file's
 * signature file, hashes, name, timestamps and size in its constructor.
 */
using Duplicati.Library.SharpRSync.Streaming;
using MellaTix.Utilities;
using System.Linq;
using System.IO;
using VSS;

namespace EvveLio.DataTransfer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class RDiffHelper
    {
        /// <summary>
        /// deltaOutputFile stays "" unless result.success is true, so callers must check one or the
        /// other before using the path. Nothing here deletes the temporary file.
        /// </summary>
        public static GenerateDeltaResult generateDelta(byte[] signature, string pathToModifiedFile, out string deltaOutputFile, IFileAccessor fileAccessor)
        {
            deltaOutputFile = "";

            string tmpDeltaFile = FileManager.getRandomFileName();

            var result = Helper.generateDelta(new MemoryStream(signature), 
                fileAccessor.getFileStream(pathToModifiedFile), 
                tmpDeltaFile, 
                true);

            if (result.success)
            {
                deltaOutputFile = tmpDeltaFile;
            }

            return result;
        }

        /// <summary>
        /// The signature goes to a random temporary path, which nothing here deletes.
        /// </summary>
        public static GenerateSigResult generateSig(string filePath, IFileAccessor fileAccessor, out string sigFilePath)
        {
            sigFilePath = ""; //initialize

            string tmpSigFilePath = FileManager.getRandomFileName();
            var fh = fileAccessor.getFileStream(filePath);
            var result = Helper.generateSignature(fh, true, true, tmpSigFilePath, true, "", null);

            if (result.success)
            {
                sigFilePath = tmpSigFilePath;
            }

            return result;
        }

        public static GenerateSigResult generateSig(string filePath, IFileAccessor fileAccessor, out byte[] sigData, string sigOutputFile = "")
        {
            sigData = null;

            // The signature is written to an in-memory stream, and its bytes are copied out only
            // on success. The stream is disposed when the method returns.
            using (MemoryStream outStream = new MemoryStream())
            {
                var result = Duplicati.Library.SharpRSync.Streaming.Helper.generateSignature(fileAccessor.getFileStream(filePath), true, true, "", true, "", outStream);

                if (result.success)
                {
                    sigData = outStream.ToArray();
                }

                return result;
            }
        }

        public static bool patchFile(string filePath, string delta, string checksum)
        {
            // Returns true only when the hash of the patched result equals the expected checksum,
            // so the checksum must use the same hash format the helper reports.
            return Helper.patchFile(filePath, delta, "", false, "").fileHash == checksum;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Finfo
    {
        public long mtime;
        public long ctime;
        public long size;

        public string checksum = "";

        public string signatureFile = "";
        public string sighash = "";

        public string fileName = "";

        /// <summary>
        /// The hashes and signature are read through fileAccessor, but the timestamps and size come
        /// from FileInfo on the file system, so filePath must also be a real local path. If
        /// signature generation fails, signatureFile stays "" while checksum still takes
        /// result.fileHash.
        /// </summary>
        public Finfo(string filePath, IFileAccessor fileAccessor)
        {
            GenerateSigResult result = RDiffHelper.generateSig(filePath, fileAccessor, out this.signatureFile);

            this.checksum = result.fileHash;
            this.sighash = result.sigHash;
            this.fileName = Path.GetFileName(filePath);

            FileInfo f = new FileInfo(filePath);
            // ToBinary keeps the DateTime Kind, so DateTime.FromBinary restores the same local
            // time.
            mtime = f.LastWriteTime.ToBinary();
            ctime = f.CreationTime.ToBinary();
            size = f.Length;
        }
    }
}
