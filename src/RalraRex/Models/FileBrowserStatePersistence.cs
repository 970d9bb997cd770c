using System;
using System.Collections.Generic;
using System.Linq;
using RalraRex.Utilities;

namespace RalraRex.Models
{
    /// <summary>
    /// The backup selection. A ticked folder includes its subtree; an excluded folder or file
    /// inside it is left out; a file or folder can be included inside an excluded one. Only the
    /// entries that differ from what their parent folder gives are kept. Paths match without
    /// regard to case, slash direction or a trailing separator.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileBrowserStatePersistence
    {
        /// <summary>
        /// Keys keep the spelling they were set with; every lookup normalises the keys, so the
        /// comparer alone does not decide a match.
        /// </summary>
        public Dictionary<string, bool> includeFiles = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, bool> includeFolders = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, bool> excludeFiles = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, bool> excludeFolders = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Upper-cases, turns '/' into '\', collapses repeated separators and drops a trailing one:
        /// "c:/Data//x/" gives "C:\DATA\X". A leading "\\" also collapses to one "\". Null gives
        /// "".
        /// </summary>
        private static string norm(string path)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in path ?? "")
            {
                char s = c == '/' ? '\\' : char.ToUpperInvariant(c);
                if (s == '\\' && sb.Length > 0 && sb[sb.Length - 1] == '\\') continue;
                sb.Append(s);
            }
            return sb.ToString().TrimEnd('\\');
        }

        private static bool isSelfOrBelow(string path, string folder)
        {
            // The separator test keeps "C:\AB" from counting as below "C:\A".
            return path == folder || path.StartsWith(folder + "\\");
        }

        private static bool contains(Dictionary<string, bool> set, string normPath)
        {
            return set.Keys.Any(k => norm(k) == normPath);
        }

        /// <summary>
        /// What the nearest listed folder at or above the path gives; nothing listed is excluded.
        /// </summary>
        private bool folderIncludes(string normPath, bool selfToo)
        {
            // The longest matching key wins, so the nearest listed folder decides. On a tie the
            // include set is scanned first and keeps it.
            int best = -1;
            bool included = false;
            foreach (var set in new[] { includeFolders, excludeFolders })
            {
                foreach (string key in set.Keys)
                {
                    string k = norm(key);
                    // Without selfToo the folder's own entry is skipped, which gives what its
                    // parent passes down.
                    if (k.Length > best && isSelfOrBelow(normPath, k) && (selfToo || k != normPath))
                    {
                        best = k.Length;
                        included = set == includeFolders;
                    }
                }
            }
            return included;
        }

        public bool getFileCheckState(string path)
        {
            string p = norm(path);
            // An exclude entry for the file outranks an include entry for it.
            if (contains(excludeFiles, p)) return false;
            if (contains(includeFiles, p)) return true;
            return folderIncludes(p, false);
        }

        public CheckState getDirCheckState(string path)
        {
            string p = norm(path);
            bool included = folderIncludes(p, true);
            // Only entries of the opposite kind strictly below the folder make it intermediate.
            // Same-kind entries change nothing visible.
            var opposite = included ? excludeFolders.Keys.Concat(excludeFiles.Keys) : includeFolders.Keys.Concat(includeFiles.Keys);
            if (opposite.Any(k => { string n = norm(k); return n != p && isSelfOrBelow(n, p); }))
            {
                return CheckState.INTERMEDIATE;
            }
            return included ? CheckState.CHECKED : CheckState.UNCHECKED;
        }

        public void setFileCheckState(string path, bool check)
        {
            string p = norm(path);
            // The file's own entries go first, so the inherited state below comes from folders
            // alone.
            removeWhere(includeFiles, k => k == p);
            removeWhere(excludeFiles, k => k == p);
            bool inherited = folderIncludes(p, false);
            // An entry is kept only where it differs from the inherited state, stored under the
            // path as given.
            if (check && !inherited) includeFiles[path] = true;
            if (!check && inherited) excludeFiles[path] = true;
        }

        /// <summary>
        /// The whole subtree takes the new state: entries below the folder are dropped.
        /// </summary>
        public void setDirCheckState(string path, bool check)
        {
            string p = norm(path);
            foreach (var set in new[] { includeFiles, includeFolders, excludeFiles, excludeFolders })
            {
                // This also removes the folder's own entry. The parent's state is then what
                // decides whether a new entry is needed.
                removeWhere(set, k => isSelfOrBelow(k, p));
            }
            bool inherited = folderIncludes(p, false);
            if (check && !inherited) includeFolders[path] = true;
            if (!check && inherited) excludeFolders[path] = true;
        }

        /// <summary>
        /// The keys are copied to a list first, because a dictionary cannot change while its keys
        /// are enumerated.
        /// </summary>
        private static void removeWhere(Dictionary<string, bool> set, Func<string, bool> match)
        {
            foreach (string key in set.Keys.Where(k => match(norm(k))).ToList())
            {
                set.Remove(key);
            }
        }

        public void printDebugData()
        {
            Logger.logMessage("selection: include folders [" + string.Join("; ", includeFolders.Keys) + "], exclude folders [" + string.Join("; ", excludeFolders.Keys)
                + "], include files [" + string.Join("; ", includeFiles.Keys) + "], exclude files [" + string.Join("; ", excludeFiles.Keys) + "]", Logger.LogFile.DEBUG_INFO);
        }
    }
}
