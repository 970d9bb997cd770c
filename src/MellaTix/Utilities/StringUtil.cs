using System.Runtime.InteropServices;
using System.Text;

namespace MellaTix.Utilities
{
    /// <summary>
    /// Makes server-side names usable as local file and folder names by replacing the characters
    /// Windows forbids with '_'.
    /// </summary>
    [ComVisible(false)]
    public static class StringUtil
    {
        public static string cleanIllegalFileChars(string fileName)
        {
            return replace(fileName, "\\/:*?\"<>|");
        }

        /// <summary>
        /// A whole path keeps its separators and drive colon; a single folder name (nameOnly) loses
        /// them too.
        /// </summary>
        public static string cleanIllegalPathChars(string path, bool nameOnly)
        {
            return replace(path, nameOnly ? "\\/:*?\"<>|" : "*?\"<>|");
        }

        private static string replace(string value, string illegal)
        {
            if (value == null) return null;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                sb.Append(c < 32 || illegal.IndexOf(c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }
    }
}
