// A stand-in for BplusDotNet's BplusTree (an outside library that no package registry serves):
// a string-to-string dictionary kept in one file, with only the members the program calls.
// Every write is appended to the file at once (the program always opens it anew, with reset).
// All members lock, since several threads of a backup run share one tree.
using System;
using System.Collections.Generic;
using System.IO;

namespace BplusDotNet
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BplusTree
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
        private readonly BinaryWriter file;

        /// <param name="reset">start the file anew instead of appending to it</param>
        public BplusTree(string fileName, bool reset)
        {
            file = new BinaryWriter(new FileStream(fileName, reset ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
        }

        public bool ContainsKey(string key)
        {
            lock (entries)
            {
                return entries.ContainsKey(key);
            }
        }

        public string this[string key]
        {
            get
            {
                lock (entries)
                {
                    return entries[key];
                }
            }
            set
            {
                lock (entries)
                {
                    entries[key] = value;
                    file.Write(key);
                    file.Write(value);
                    file.Flush();
                }
            }
        }
    }
}
