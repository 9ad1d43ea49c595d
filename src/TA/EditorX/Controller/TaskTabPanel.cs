using System;
using System.Windows.Forms;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// The strip of task tabs. Tabs have a fixed width and sit left to right by Index; a window of
    /// as many tabs as fit is shown and the others are hidden.
    /// </summary>
    public class TaskTabPanel : Panel
    {
        private const int TabWidth = 130;
        private int firstVisibleIndex;

        /// <summary>
        /// The tab whose task the viewer shows.
        /// </summary>
        public TaskTab ActiveTasklabel { get; set; }

        /// <summary>
        /// While a debug session runs, clicks on the tabs (activate, close) are ignored.
        /// </summary>
        public bool IsDebugStarted { get; set; }

        /// <summary>
        /// How many tabs fit in the width, at least 1.
        /// </summary>
        public int GetVisibleTabCount
        {
            get { return Math.Max(1, ClientSize.Width / TabWidth); }
        }

        /// <summary>
        /// Recomputes how many tabs fit and lays them out again from the first tab.
        /// </summary>
        public void ResetVisibleCount()
        {
            firstVisibleIndex = 0;
            ArrangeTabs();
        }

        /// <summary>
        /// Slides the window of visible tabs so that the tab is shown.
        /// </summary>
        public void EnsureVisible(TaskTab tab)
        {
            if (tab == null)
            {
                return;
            }
            if (tab.Index < firstVisibleIndex)
            {
                firstVisibleIndex = tab.Index;
            }
            else if (tab.Index >= firstVisibleIndex + GetVisibleTabCount)
            {
                firstVisibleIndex = tab.Index - GetVisibleTabCount + 1;
            }
            ArrangeTabs();
        }

        /// <summary>
        /// Called while a closing tab is still in the strip: when it is the active one, the next
        /// tab (else the previous one) becomes active; with none left ActiveTasklabel is null.
        /// </summary>
        public void MaintainDisplayTask(TaskTab closing)
        {
            if (closing != ActiveTasklabel)
            {
                return;
            }
            TaskTab next = null;
            TaskTab previous = null;
            foreach (TaskTab tab in Controls)
            {
                if (tab.Index == closing.Index + 1)
                {
                    next = tab;
                }
                else if (tab.Index == closing.Index - 1)
                {
                    previous = tab;
                }
            }
            ActiveTasklabel = next ?? previous;
            if (ActiveTasklabel != null)
            {
                ActiveTasklabel.IsActive = true;
                ActiveTasklabel.Visible = true;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ArrangeTabs();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            ArrangeTabs();
        }

        private void ArrangeTabs()
        {
            var count = GetVisibleTabCount;
            firstVisibleIndex = Math.Max(0, Math.Min(firstVisibleIndex, Controls.Count - count));
            foreach (TaskTab tab in Controls)
            {
                tab.SetBounds((tab.Index - firstVisibleIndex) * TabWidth, 0, TabWidth, ClientSize.Height);
                tab.Visible = tab.Index >= firstVisibleIndex && tab.Index < firstVisibleIndex + count;
            }
        }
    }
}
