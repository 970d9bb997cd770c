/*
 * A ListView that turns on double buffering when it is built, so redraws are composed off screen
 * before they are shown.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.Controls
{
	[ComVisible(false)]
    public class FlickerFreeListView : ListView //Extends the ListView Object
    {
        public FlickerFreeListView()
        {
            DoubleBuffered = true;
        }
    }
}
