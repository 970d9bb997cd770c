/*
 * A subclass of inAction that adds no members and has an empty constructor.
 */
using System.Data.SQLite;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RalraRex.DatabaseV2
{
    [ComVisible(false)]
    public class failed_inAction:inAction
    {
        public failed_inAction()
        {}
    }
}
