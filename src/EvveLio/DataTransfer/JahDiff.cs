/*
 * Drives an external rdiff tool to make file signatures and deltas and to patch a file from a
 * delta. Each public method writes its inputs to random temp files through FileManager and runs
 * the tool once through runRDiff. It then reads or checks the output file and deletes the temp
 * files it made. Success is judged by whether the expected output file exists, and for patching
 * also by an MD5 match. It is not judged by the tool's exit status, which is never read. Source
 * paths come from the given IFileAccessor, except in patchFile, which uses its path as given.
 */
using EvveLio.Request.RequestObjects;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace EvveLio.DataTransfer
{
    [ComVisible(false)]
    public static class JahDiff
    {
        /// <summary>
        /// Picks the tool's subcommand and argument layout in runRDiff; the numeric values play no
        /// part.
        /// </summary>
        private enum RDiffCommandType
        {
            signature = 1,
            delta = 2,
            patch = 3
        }

        /// <summary>
        /// Returns the signature as bytes and removes the temp signature file, so nothing is left
        /// on disk.
        /// </summary>
        public static byte[] getFileSignature(string fileName, VSS.IFileAccessor fileAccessor)
        {
            string signaturePath = FileManager.getRandomFileName();
            runRDiff(RDiffCommandType.signature, fileAccessor.getFilePath(fileName), "", "", signaturePath);
            byte[] signature = FileManager.getByteArrayFromFile(signaturePath, fileAccessor);
            File.Delete(signaturePath);
            return signature;
        }

        /// <summary>
        /// Unlike getFileSignature, this leaves the signature file in place. The caller owns it and
        /// must delete it. The result is an empty string when the tool wrote nothing.
        /// </summary>
        public static string getFileSignaturePath(string fileName, VSS.IFileAccessor fileAccessor)
        {
            string signaturePath = FileManager.getRandomFileName();
            runRDiff(RDiffCommandType.signature, fileAccessor.getFilePath(fileName), "", "", signaturePath);
            if (File.Exists(signaturePath))
            {
                return signaturePath;
            }
            else
            {
                return "";
            }
        }

        public static byte[] getDelta(string fileName, byte[] signature, VSS.IFileAccessor fileAccessor)
        {
            // A null signature gives an empty delta without running the tool.
            if (signature == null)
            {
                return new byte[0];
            }
            string signatureFile = FileManager.writeBytesToRandomFile(signature);
            string deltaPath = FileManager.getRandomFileName();
            runRDiff(RDiffCommandType.delta, fileAccessor.getFilePath(fileName), signatureFile, "", deltaPath);
            byte[] delta = FileManager.getByteArrayFromFile(deltaPath, fileAccessor);
            File.Delete(deltaPath);
            File.Delete(signatureFile);
            return delta;
        }

        /// <summary>
        /// Returns the path of a non-empty delta file, which the caller then owns, or an empty
        /// string. A null signature, a missing output and a zero-length output all give the empty
        /// string.
        /// </summary>
        public static string getDeltaFile(string fileName, byte[] signature, VSS.IFileAccessor fileAccessor)
        {
            if (signature == null)
            {
                return "";
            }
            string signatureFile = FileManager.writeBytesToRandomFile(signature);
            string deltaPath = FileManager.getRandomFileName();
            runRDiff(RDiffCommandType.delta, fileAccessor.getFilePath(fileName), signatureFile, "", deltaPath);
            // The signature temp file is only needed by the tool, so it goes as soon as the tool
            // has exited.
            File.Delete(signatureFile);

            if (File.Exists(deltaPath))
            {
                FileInfo fi = new FileInfo(deltaPath);
                if (fi.Length > 0)
                {
                    return deltaPath;
                }
            }
            // Removes a zero-length output. When nothing was written there is no file, and
            // File.Delete does nothing.
            File.Delete(deltaPath);
            return "";
        }

        /// <summary>
        /// Builds the patched file in a temp location and puts it in place only when its MD5 equals
        /// newChecksum. It returns true only if fileName exists afterwards. A mismatch or a missing
        /// output leaves the original file as it was and returns false.
        /// </summary>
        public static bool patchFile(string fileName, byte[] signature, byte[] delta, string newChecksum)
        {
            string signatureFile = FileManager.writeBytesToRandomFile(signature);
            string deltaFile = FileManager.writeBytesToRandomFile(delta);
            string newFile = FileManager.getRandomFileName();
            runRDiff(RDiffCommandType.patch, fileName, signatureFile, deltaFile, newFile);
            File.Delete(signatureFile);
            File.Delete(deltaFile);
            if (File.Exists(newFile))
            {
                // The temp output is an ordinary file, so a StandardFile accessor is used to hash
                // it whatever dataset fileName belongs to.
                string newSum = FileManager.getMD5FromFile(newFile, new VSS.StandardFile());
                if (newSum == newChecksum) // we have a checksum match - let's be 1000% sure
                {
                    if (File.Exists(fileName))
                    {
                        // The old file is moved aside so the move below does not fail because the
                        // target exists; a copy left by an earlier interrupted patch goes first.
                        File.Delete(fileName + ".TMP");
                        File.Move(fileName, fileName + ".TMP");
                    }
                    File.Move(newFile, fileName);
                    File.Delete(newFile);
                    // The old content is discarded only after the new file is in place.
                    File.Delete(fileName + ".TMP");
                    if (File.Exists(fileName))
                    {
                        return true;
                    }
                }
            }
            // Reached on any failure path, and the unused patch output is discarded.
            if (File.Exists(newFile))
            {
                File.Delete(newFile);
            }          
            
            return false;
        }

        /// <summary>
        /// Argument order per command: signature takes "input" "output"; delta takes "signature"
        /// "input" "output"; patch takes "basis" "delta" "output". Each path is wrapped in double
        /// quotes so that spaces in paths survive.
        /// </summary>
        private static bool runRDiff(RDiffCommandType command, string inputFile, string inputSigFile, string inputDeltaFile, string outputFile)
        {
            string rDiffCommand = "";
            string rDiffParams = "";
            switch (command)
            {
                case RDiffCommandType.signature:
                    rDiffCommand = "signature ";
                    rDiffParams = "\"" + inputFile + "\" \"" + outputFile + "\"";
                    break;
                case RDiffCommandType.delta:
                    rDiffCommand = "delta ";
                    rDiffParams = "\"" + inputSigFile + "\" \"" + inputFile + "\" \"" + outputFile + "\"";
                    break;
                case RDiffCommandType.patch:
                    rDiffCommand = "patch ";
                    rDiffParams = "\"" + inputFile + "\" \"" + inputDeltaFile + "\" \"" + outputFile + "\"";
                    break;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // With UseShellExecute off, the executable is launched directly and CreateNoWindow
            // takes effect.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            // The tool runs in FileManager's working directory, which is also where the bundled
            // executable is looked for.
            startInfo.WorkingDirectory = FileManager.getWorkingDir();
            // The bundled executable is taken from the working directory when it is there.
            startInfo.FileName = FileManager.getWorkingDir().TrimEnd('\\') + "\\ValvaRo.exe";
            // Without the bundled tool, librsync's rdiff on the PATH takes the same command line.
            if (!File.Exists(startInfo.FileName)) startInfo.FileName = "rdiff";
            startInfo.Arguments = rDiffCommand + rDiffParams;
            try
            {
                using (Process exeProcess = Process.Start(startInfo))
                {
                    // Blocks with no timeout until the tool exits.
                    exeProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // Only failures to start or wait on the process land here, for example when
                // neither executable can be found.
                return false;
            }

            return true;
        }

    }
}
