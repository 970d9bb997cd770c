using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RalraRex.Components
{
    /// <summary>
    /// A folder of the file system tree: populate reads its subfolders from disk and
    /// genreteTreeView adds one node per subfolder, tagged with that subfolder's Folder.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Folder
    {
        private List<Folder> subFolders = new List<Folder>();

        public string path { get; private set; }

        public Folder(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the subfolders again, sorted by name; a folder that cannot be read has none.
        /// </summary>
        public void populate()
        {
            List<Folder> folders = new List<Folder>();
            try
            {
                foreach (string dir in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                {
                    folders.Add(new Folder(dir));
                }
            }
            catch (Exception) { }
            subFolders = folders;
        }

        /// <summary>
        /// A child that has subfolders of its own gets an untagged placeholder node, so it shows
        /// an expander; expanding it rebuilds its children from disk.
        /// </summary>
        public void genreteTreeView(TreeNode parentNode)
        {
            foreach (Folder folder in subFolders)
            {
                TreeNode node = new TreeNode(Path.GetFileName(folder.path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
                node.ImageKey = node.SelectedImageKey = "folder";
                node.Tag = folder;
                if (folder.hasSubFolders())
                {
                    node.Nodes.Add(new TreeNode(""));
                }
                parentNode.Nodes.Add(node);
            }
        }

        private bool hasSubFolders()
        {
            try
            {
                return Directory.EnumerateDirectories(path).Any();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
