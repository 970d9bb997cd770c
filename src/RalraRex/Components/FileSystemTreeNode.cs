/*
 * A Windows Forms tree node that keeps a Folder object from Amazon.S3.Model alongside its display
 * text.
 */
using System.Windows.Forms;
using Amazon.S3.Model;

namespace RalraRex.Components
{
    class FileSystemTreeNode : TreeNode
    {
        public Folder folder { get; set; }
        public FileSystemTreeNode(string text, Folder folder) : base(text)
        {
            this.folder = folder;
        }
    }
}
