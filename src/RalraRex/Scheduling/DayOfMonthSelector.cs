/*
 * A WinForms control for picking days of the month: 31 toggle buttons in a grid, plus a Last Day
 * toggle and a Select All button from the designer. Selections round-trip through a text state
 * string. getStateString writes it, and setFromStateString reads it back through
 * AdvancedBackupScheduling.getMonthDayStates. Both rely on the buttons being stored in day order.
 * User clicks on any day button, on Last Day or on Select All raise ChangesMade. Loading a state
 * string does not.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalraRex.Scheduling
{
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class DayOfMonthSelector : UserControl
    {
        /// <summary>
        /// Day buttons in day order: index 0 is day 1 and index 30 is day 31, which both
        /// state-string methods depend on.
        /// </summary>
        private List<CheckBox> checkButtons;

        public DayOfMonthSelector()
        {
            InitializeComponent();
            initControls();
        }

        public void setFromStateString(string state)
        {
            Scheduling.MonthDayStateList dayStateList = AdvancedBackupScheduling.getMonthDayStates(state);
            if (checkButtons == null)
            {
                return;
            }
            for (int i = 0; i < dayStateList.Count; i++)
            {
                try
                {
                    // Entries past the 31 buttons throw on indexing and are skipped by the catch.
                    // Setting Checked from code does not raise Click, so loading fires no
                    // ChangesMade.
                    checkButtons[i].Checked = dayStateList[i];
                }
                catch (Exception e)
                {
                }
            }
            try
            {
                lastDayCheckbox.Checked = dayStateList.lastDayChecked;
            }
            catch (Exception e)
            {
            }
        }

        public string getStateString()
        {
            if (checkButtons == null)
            {
                return "";
            }
            string state = "";
            // Example: with days 1 and 3 and Last Day checked, the result is "1,0,1,0,...,0|l=1",
            // with 31 digits before the bar.
            foreach (CheckBox chkBtn in checkButtons)
            {
                state += (chkBtn.Checked ? "1" : "0");
                state += ",";
            }
            // Drops the single comma left after the last digit.
            state = state.TrimEnd(char.Parse(","));
            state += "|l=" + (lastDayCheckbox.Checked ? "1" : "0");
            return state;
        }

        private void initControls()
        {
            checkButtons = new List<CheckBox>();
            int width = 30;
            int height = 20;

            int x = 1;
            // Four rows of eight 30 by 20 cells. The break ends only the inner loop, so the fourth
            // row holds days 25 to 31 and the grid fills 80 pixels, above the designer's buttons
            // at top 83.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (x > 31)
                    {
                        break;
                    }
                    CheckBox cb = new CheckBox();

                    cb.Appearance = System.Windows.Forms.Appearance.Button;
                    checkButtons.Add(cb);

                    cb.Left = j * width;
                    cb.Top = i * height;
                    // Tag carries the day number; Text shows the same number.
                    cb.Tag = x;
                    cb.Text = x.ToString();

                    cb.Height = height; cb.Width = width;

                    cb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    cb.Click += new EventHandler(dayClickHandler);
                    this.Controls.Add(cb);
                    x++;
                }
            }

        }

        private void selectAllButton_Click(object sender, EventArgs e)
        {
            // Acts as a toggle seeded from Last Day. If Last Day was off, everything gets checked.
            // If it was on, each unchecked day gets checked and clears allChecked; for example,
            // day 5 off means day 5 is checked and nothing is cleared. Only when every day was
            // already checked does the second loop uncheck all.
            bool allChecked = lastDayCheckbox.Checked;
            if (!allChecked)
            {
                lastDayCheckbox.Checked = true;
            }
            foreach (CheckBox cb in checkButtons)
            {
                if (!allChecked)
                {
                    cb.Checked = true;
                }
                if (!cb.Checked)
                {
                    cb.Checked = true;
                    allChecked = false;
                }
            }
            if (allChecked)
            {
                lastDayCheckbox.Checked = false;
                foreach (CheckBox cb in checkButtons)
                {
                    cb.Checked = false;
                }
            }
            OnChangesMade();
        }

        private EventHandler _globalChangesMade;
        /// <summary>
        /// Explicit accessors keep subscribers in _globalChangesMade, the field OnChangesMade
        /// invokes.
        /// </summary>
        public event EventHandler ChangesMade { add { _globalChangesMade = (EventHandler)Delegate.Combine(_globalChangesMade, value); } remove { _globalChangesMade = (EventHandler)Delegate.Remove(_globalChangesMade, value); } }

        /// <summary>
        /// Attached to every day button and to Last Day, so any user toggle reports a change.
        /// </summary>
        private void dayClickHandler(object sender, EventArgs e)
        {
            OnChangesMade();
        }
        private void OnChangesMade()
        {
            // With no subscribers the field is null and raising is skipped.
            if (_globalChangesMade != null)
            {
                _globalChangesMade(this, new EventArgs());
            }
        }
    }
}
