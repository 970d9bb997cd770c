/*
 * Builds a list row for one file: the file name as text, the full path as image key, and sub-items
 * for size in kilobytes, extension and last write time. If reading any sub-item value throws, the
 * constructor returns early with only the name column filled.
 */
using RalraRex.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace RalraRex.Components
{
    [ComVisible(false)]
    public class FileListViewItem : ListViewItem
    {
        #region Properties
        /// <summary>
        /// A <see cref="FileInfo"/> Instance of the file for the current List Item
        /// </summary>
        private FileInfo _fileInfo;
        public FileInfo fileInfo
        {
            get { return this._fileInfo; }
            set { this._fileInfo = value; }
        }
        #endregion

        #region Public Methods
        public FileListViewItem(FileInfo fileInfo, bool Checked=false)
        {
            this._fileInfo = fileInfo;
            this.Text = fileInfo.Name;
            // The full path is the default icon key; FileListView.Add replaces it with the
            // extension for most file types.
            this.ImageKey = fileInfo.FullName;
            try
            {
                // The order of these values must match the Size, Type and Date Modified columns
                // that FileListView adds after Name.
                string[] subitems = { 
                                Converters.convertBytesToKiloBytes(fileInfo.Length), 
                                fileInfo.Extension, 
                                fileInfo.LastWriteTime.ToString()
                            };
                this.SubItems.AddRange(subitems);
            }
            catch (Exception)
            {
                // Returning here also skips the Checked assignment, so a row whose details could
                // not be read stays unchecked.
                return;
            }
            this.Checked = Checked;
        }

        #endregion
    }
}
