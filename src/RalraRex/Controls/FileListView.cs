/*
 * Shows files as a checkbox details list that keeps its own backing list of items apart from the
 * displayed Items. Add only registers the icon, restores the check state and appends to the
 * backing list, and refreshList then copies that list into the control. Check states are read from
 * and written to the FileBrowserStatePersistence object, which must be assigned through
 * statePersistance before Add or any check change, since both use it without a null test. Icons
 * are cached in one ImageList keyed by extension, or by full path for .exe, .ico and extensionless
 * files. Clicking a column updates the sorter and re-sorts.
 */
using RalraRex.Components;
using RalraRex.Models;
using RalraRex.Utilities;
using RalraRex.Win32;
using MellaTix.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RalraRex.Controls
{
    [ComVisible(false)]
    public class FileListView : FlickerFreeListView
    {
        #region Fields

        /// <summary>
        /// Serves as SmallImageList; its keys are either extensions such as ".txt" or full file
        /// paths.
        /// </summary>
        private ImageList _iconImageList;
        private ColumnHeader _nameColumnHeader;
        private ColumnHeader _sizeColumnHeader;
        private ColumnHeader _typeColumnHeader;
        private ColumnHeader _dateModifiedColumnHeader;

        /// <summary>
        /// Items here are not visible until refreshList copies them into Items.
        /// </summary>
        private List<FileListViewItem> _listViewItemCollection;

        /// <summary>
        /// Keyed by full file path, so a file's check state survives clearList and is restored when
        /// the same path is added again.
        /// </summary>
        private FileBrowserStatePersistence _statePersistance;

        private FileListViewColumnSorter _listViewSorter;
        #endregion

        #region Properties

        public FileBrowserStatePersistence statePersistance
        {
            get { return _statePersistance; }
            set { _statePersistance = value; }
        }

        public List<FileListViewItem> listViewItemCollection
        {
            get { return _listViewItemCollection; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// To turn off some regularly firing, unwanted events e.g. check state changed
        /// </summary>
        private bool _fireCheckEvents = true;

        public FileListView()
        {
            init();
        }

        public void Add(FileListViewItem fileListViewItem)
        {
            // A null item is ignored before the control is disabled, so Enabled is left unchanged.
            if (fileListViewItem == null) return;

            // disable the redraw event to avoid flickering while adding items
            this.Enabled = false;

            string fileName = fileListViewItem.fileInfo.FullName;
            string fileKey = fileName;

            string ext = fileListViewItem.fileInfo.Extension;
            // Example: "report.pdf" gets the key ".pdf" and shares one icon with every PDF, while
            // "setup.exe", "app.ico" and "Makefile" keep their full path as key and each get their
            // own icon.
            if (ext != ".exe" && ext != ".ico" && !String.IsNullOrEmpty(ext))
            {
                fileKey = fileListViewItem.fileInfo.Extension;
                fileListViewItem.ImageKey = fileKey;
            }

            // SmallImageList is the _iconImageList set in init, so the lookup and the Add use the
            // same collection and each key's icon is fetched only once.
            if (!SmallImageList.Images.ContainsKey(fileKey))
            {
                _iconImageList.Images.Add(fileKey, IconFinder.getDefaultFileIconImage(fileName, true));
            }

            // load the check state from backup state variable
            fileListViewItem.Checked = _statePersistance.getFileCheckState(fileName);

            // The check state was set before the item joins any ListView, so setting it here
            // raises no ItemChecked event that would write it back.
            _listViewItemCollection.Add(fileListViewItem);

            // re-enable to draw event
            this.Enabled = true;
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            // Cleared only while refreshList rebuilds Items, so check events raised during that
            // rebuild are ignored.
            if (!_fireCheckEvents) return;
            // Items of other types still reach the base handler but their state is not persisted.
            if (e.Item is FileListViewItem)
            {
                FileListViewItem fileListViewItem = e.Item as FileListViewItem;
                _statePersistance.setFileCheckState(fileListViewItem.fileInfo.FullName, e.Item.Checked);
            }
            base.OnItemChecked(e);

            // Runs for every check change that passes the flag test, whether or not it was
            // persisted.
            _statePersistance.printDebugData();
        }

        public void clearList()
        {
            // The persisted check states are not cleared here.
            _listViewItemCollection.Clear();
            this.Items.Clear();
        }

        public void refreshList()
        {
            _fireCheckEvents = false;
            this.Items.Clear();
            // Pending window messages, including any raised by the clear, are handled while
            // _fireCheckEvents is still false.
            Application.DoEvents();
            // Rows appear in the order of the backing list.
            this.Items.AddRange(_listViewItemCollection.ToArray());
            _fireCheckEvents = true;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Message 0xF goes through handlePaint so subclasses can override it; every other
                // message goes straight to the base procedure.
                case 0xF:
                    handlePaint(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Sorting event handler
        /// </summary>
        /// <param name="e"></param>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // ColumnClick subscribers run before the sort settings change.
            base.OnColumnClick(e);
             // Determine if clicked column is already the column that is being sorted. 
            if (e.Column == _listViewSorter.SortColumn)
            {
                // Reverse the current sort direction for this column. 
                if (_listViewSorter.Order == SortOrder.Ascending)
                {
                    // Example: clicking Size twice sorts ascending, then descending.
                    _listViewSorter.Order = SortOrder.Descending;
                }
                else
                {
                    _listViewSorter.Order = SortOrder.Ascending;
                }
            }
            else // Set the column number that is to be sorted; default to ascending. 
            {
                // A different column always starts in ascending order.
                _listViewSorter.SortColumn = e.Column;
                _listViewSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options. 
            this.Sort();
        }
        #endregion

        #region Private Methods
        private void init()
        {
            // Called only from the constructor; every field that Add, refreshList and
            // OnColumnClick use is created here.
            _listViewItemCollection = new List<FileListViewItem>();

            _iconImageList = new ImageList();

            _nameColumnHeader = new ColumnHeader();
            _nameColumnHeader.Text = "Name";
            _nameColumnHeader.Width = 253;

            _sizeColumnHeader = new ColumnHeader();
            _sizeColumnHeader.Text = "Size";
            _sizeColumnHeader.Width = 77;

            _typeColumnHeader = new ColumnHeader();
            _typeColumnHeader.Text = "Type";
            _typeColumnHeader.Width = 72;

            _dateModifiedColumnHeader = new ColumnHeader();
            _dateModifiedColumnHeader.Text = "Date Modified";
            _dateModifiedColumnHeader.Width = 166;

            // 32-bit depth keeps the alpha channel of shell icons.
            _iconImageList.ImageSize = new Size(16, 16);
            _iconImageList.ColorDepth = ColorDepth.Depth32Bit;

            SmallImageList = _iconImageList;
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            BorderStyle = BorderStyle.FixedSingle;
            CheckBoxes = true;
            // Column order matches the sub-item order built by FileListViewItem: Name, Size, Type,
            // Date Modified.
            Columns.AddRange(new ColumnHeader[] {
                _nameColumnHeader,
                _sizeColumnHeader,
                _typeColumnHeader,
                _dateModifiedColumnHeader
            });
            FullRowSelect = true;
            LabelWrap = false;
            Location = new Point(0, 0);
            Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            MultiSelect = false;
            Name = "fileList";
            ShowGroups = false;
            TabIndex = 0;
            UseCompatibleStateImageBehavior = false;
            View = View.Details;

            _listViewSorter = new FileListViewColumnSorter();
            // Sort and OnColumnClick rely on this same sorter instance.
            base.ListViewItemSorter = _listViewSorter;



        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Creates a Graphics for the control around the base paint handling and disposes it
        /// afterwards; this is the override point for subclasses.
        /// </summary>
        protected virtual void handlePaint(ref Message m)
        {
            using (Graphics g = this.CreateGraphics())
            {
                base.WndProc(ref m);
            }
        }
    }
}
