/*
 * Shows one restore file as a list row. The row text is the file name, and the subitems are the
 * size in kilobytes, the extension and the modified time. The file detail, full path and extension
 * are kept on the item for later lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalraRex.Utilities;
using System.Runtime.InteropServices;

namespace RalraRex.Components
{
    [ComVisible(false)]
    public class RestoreFileListViewItem : ListViewItem
    {
        
        private EvveLio.Request.RequestObjects.FileDetail @_rFile;
        public EvveLio.Request.RequestObjects.FileDetail rFile
        {
            set { @_rFile = value; }
            get { return @_rFile; }
        }
        private string @_fullPath;
        public string fullPath
        {
            set { @_fullPath = value; }
            get { return @_fullPath; }
        }
        private string @_extension;
        public string extension
        {
            set { @_extension = value; }
            get { return @_extension; }
        }

        public RestoreFileListViewItem(EvveLio.Request.RequestObjects.FileDetail rFile, string fullPath, bool Checked = false)
    {
            // A null detail returns early. The item then has no text and no subitems, and its
            // three fields stay null.
            if (rFile == null)
            {
                return;
            }
            _rFile      = rFile;
            _fullPath   = fullPath;
            

            /** SUB ITEM 0 **/
            this.Text  = rFile.filename;
            ImageKey   = fullPath;

           
            // The extension is taken from the last dot. For example, "report.tar.gz" has its last
            // dot at 10, which gives ".gz". A name with no dot (-1) or only a leading dot (0)
            // keeps the whole file name as its extension.
            int start                   = rFile.filename.LastIndexOf(".");
            string extension            = rFile.filename;

            if (start > 0){
                extension = extension.Substring(start, (rFile.filename.Length - start));
            }
            _extension           = extension;

            string[] items = {
                Converters.convertBytesToKiloBytes(rFile.size),
                extension,
                rFile.modified.ToString()
            };

            SubItems.AddRange(items);
            this.Checked = Checked;
        }
    }
}
