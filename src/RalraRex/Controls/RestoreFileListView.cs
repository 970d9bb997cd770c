/*
 * A checkbox list view in details mode that lists restore files with a small system icon per file
 * type and keeps each row's checked state in a shared state persistence object, keyed by full
 * path. Add only appends to a private backing list. Rows appear in the view after refreshList
 * copies that list into Items and reapplies the saved check states. OnItemChecked writes user
 * check changes back to persistence. Column clicks update a column sorter and re-sort.
 * statePersistance must be assigned before Add, refreshList or any check event, because all three
 * dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using RalraRex.Models;
using RalraRex.Components;

namespace RalraRex.Controls
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RestoreFileListView : FlickerFreeListView
    {
        private ImageList _iconImageList;
        private System.Windows.Forms.ColumnHeader _nameColumnHeader;
        private System.Windows.Forms.ColumnHeader _sizeColumnHeader;
        private System.Windows.Forms.ColumnHeader _typeColumnHeader;
        private System.Windows.Forms.ColumnHeader _dateModifiedColumnHeader;
        private List<RestoreFileListViewItem> _listViewItemCollection;
        private FileBrowserStatePersistence _statePersistance;
        private FileListViewColumnSorter _listViewSorter;
        public FileBrowserStatePersistence statePersistance
        {
            get { return _statePersistance; }
            set { _statePersistance = value; }
        }
        public List<RestoreFileListViewItem> listViewItemCollection
        {
            get { return _listViewItemCollection; }
        }
        
        /// <summary>
        /// When false, OnItemChecked returns before persisting or raising the base event.
        /// refreshList clears it while it reapplies states, so saved states are not echoed back as
        /// user edits.
        /// </summary>
        private bool _fireCheckEvents = true;

        /// <summary>
        /// init builds the columns, icon list and sorter. UserPaint and AllPaintingInWmPaint are
        /// switched off, so the native list view still does its own drawing.
        /// </summary>
        public RestoreFileListView()
        {
            init();
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, false);
        }

        /// <summary>
        /// Picks an icon key, fetches the icon once per key, restores the saved check state and
        /// appends the item to the backing list only; it shows up after refreshList.
        /// </summary>
        public void Add(RestoreFileListViewItem fileListViewItem)
        {
            this.Enabled = false;
            string key = fileListViewItem.fullPath;
            string imageKey = key;
            String ext = fileListViewItem.extension;
            // For ".txt" the key becomes ".txt", so every text file shares one icon entry. For
            // ".exe", ".ico" or no extension, the full path stays the key, since those icons
            // differ per file.
            if (ext != ".exe" && ext != ".ico" && !string.IsNullOrEmpty(ext)) {
                imageKey = fileListViewItem.extension;
                fileListViewItem.ImageKey = imageKey;
            }
            // SmallImageList is _iconImageList (set in init), so this check and the insert below
            // use the same list.
            if (!SmallImageList.Images.ContainsKey(imageKey))
            {
                try
                {
                    System.Drawing.Icon fileIcon = BlackFox.Win32.Icons.IconFromExtension(imageKey, BlackFox.Win32.Icons.SystemIconSize.Small);
                    this._iconImageList.Images.Add(imageKey, fileIcon);
                }
                catch (Exception)
                {
                    // "none" is the fallback icon registered in init.
                    fileListViewItem.ImageKey = "none";
                }
            }

            // The item is not in Items yet, so setting Checked here restores the saved state
            // without reaching OnItemChecked.
            fileListViewItem.Checked = this._statePersistance.getFileCheckState(key);
            this._listViewItemCollection.Add(fileListViewItem);

            this.Enabled = true;
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            if (!this._fireCheckEvents)
                return;
            // Items of other types still raise the base event but are not persisted.
            if (e.Item as RestoreFileListViewItem != null)
            {
                RestoreFileListViewItem item = (e.Item as RestoreFileListViewItem);
                
                this._statePersistance.setFileCheckState(item.fullPath, e.Item.Checked);
            }

            base.OnItemChecked(e);
            _statePersistance.printDebugData();
        }

        /// <summary>
        /// The persisted check states are left untouched, so the same paths come back with their
        /// checks if they are added again.
        /// </summary>
        public void clearList()
        {
            this._listViewItemCollection.Clear();
            this.Items.Clear();
        }

        /// <summary>
        /// Check events stay off for the whole rebuild. Otherwise reapplying Checked and AddRange
        /// would write the restored states back to persistence as if the user had made them.
        /// </summary>
        public void refreshList()
        {
            this._fireCheckEvents = false;
            this.Items.Clear();
            // Processes pending window messages after the clear, before the list is refilled.
            Application.DoEvents();
            foreach (RestoreFileListViewItem item in this._listViewItemCollection)
            {
                item.Checked = this._statePersistance.getFileCheckState(item.fullPath);
            }
            this.Items.AddRange(this._listViewItemCollection.ToArray());
            this._fireCheckEvents = true;
            
        }

        /// <summary>
        /// WM_PAINT goes to the overridable handlePaint and every other message goes straight to
        /// the base list view.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // WM_PAINT
                case 0x0F:
                    {
                        handlePaint(ref m);

                        break;
                    }
                default:
                    {
                        base.WndProc(ref m);
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Overridable paint hook. The default creates a Graphics for the control and forwards the
        /// message to the base WndProc inside that using block.
        /// </summary>
        protected virtual void handlePaint(ref Message m)
        {
            using (Graphics graphics = CreateGraphics())
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Example: clicking column 1 while SortColumn is 1 and Ascending flips it to Descending.
        /// Clicking column 2 instead makes SortColumn 2 and Ascending.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // Call the base class's OnColumnClick method
            base.OnColumnClick(e);

            // Determine whether the column is the same as the last column clicked.
            if (e.Column == this._listViewSorter.SortColumn) {
                // Reverse the current sort direction for this column.
                if (this._listViewSorter.Order == SortOrder.Ascending) {
                    this._listViewSorter.Order = SortOrder.Descending;
                } else {
                    this._listViewSorter.Order = SortOrder.Ascending;
                }
            } else {
                // Set the column number that is to be sorted; default to ascending.
                this._listViewSorter.SortColumn = e.Column;
                this._listViewSorter.Order = SortOrder.Ascending;
            }

            // Sort uses _listViewSorter, which init assigns as ListViewItemSorter.
            this.Sort();
        }

        private void init()
        {
            this._listViewItemCollection = new List<RestoreFileListViewItem>();
            this._iconImageList = new ImageList();
            this._nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._typeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._dateModifiedColumnHeader = new System.Windows.Forms.ColumnHeader();
            // 
            // nameColumnHeader
            // 
            this._nameColumnHeader.Text = "Name";
            this._nameColumnHeader.Width = 253;
            // 
            // sizeColumnHeader
            // 
            this._sizeColumnHeader.Text = "Size";
            this._sizeColumnHeader.Width = 77;
            // 
            // typeColumnHeader
            // 
            this._typeColumnHeader.Text = "Type";
            this._typeColumnHeader.Width = 72;
            // 
            // dateModifiedColumnHeader
            // 
            this._dateModifiedColumnHeader.Text = "Date Modified";
            this._dateModifiedColumnHeader.Width = 166;
            // 
            // iconImageList
            // 
            this._iconImageList.ImageSize = new System.Drawing.Size(16, 16);
            this._iconImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            // Registered under "none" so Add has a fallback key when icon lookup throws.
            this._iconImageList.Images.Add("none", CyteRix.Properties.Resources.fileicon);
            this.SmallImageList = this._iconImageList;
            // 
            // fileList
            // 
            this.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right)));
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // Check boxes are what make ItemChecked, and so state persistence, fire.
            this.CheckBoxes = true;
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._nameColumnHeader,
            this._sizeColumnHeader,
            this._typeColumnHeader,
            this._dateModifiedColumnHeader});
            this.FullRowSelect = true;
            this.LabelWrap = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.MultiSelect = false;
            this.Name = "fileList";
            this.ShowGroups = false;
            this.TabIndex = 0;
            this.UseCompatibleStateImageBehavior = false;
            this.View = System.Windows.Forms.View.Details;
            // 
            // ListViewSorter
            // 
            this._listViewSorter = new FileListViewColumnSorter();
            this.ListViewItemSorter = this._listViewSorter;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ResumeLayout(false);
        }
    }
}
