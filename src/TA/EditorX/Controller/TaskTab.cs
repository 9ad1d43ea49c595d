using System;
using System.Drawing;
using System.Windows.Forms;
using Automation.Common;
using Automation.Core.TaskModel;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// One tab of the task strip (TaskTabPanel): an owner-drawn label with a close glyph at its
    /// right. It has no child controls, so the strip's GetNextControl returns tabs only, and it
    /// leaves the mouse wheel unhandled, so the wheel reaches the strip's MouseWheel.
    /// </summary>
    public class TaskTab : Control
    {
        public delegate bool TabChanged(TaskTab taskTab);
        public delegate void TaskActivateDelegate(TaskTab taskTab);
        public delegate bool ClosingDelegate(TaskTab taskTab);

        private const int CloseGlyphSize = 8;
        private readonly ToolTip toolTip = new ToolTip();
        private int index;
        private bool isActive;
        private string tabToolTip;
        private Task task;
        private bool named;
        private bool isTaskUnSaved;

        /// <summary>
        /// Raised on the active tab before another tab takes its place; false keeps it active.
        /// </summary>
        public event TabChanged BeforeTabChanged;

        /// <summary>
        /// Raised when this tab becomes (or is again made) the active one.
        /// </summary>
        public event TaskActivateDelegate OnTaskActivate;

        /// <summary>
        /// Raised when the tab is asked to close; false keeps it open.
        /// </summary>
        public event ClosingDelegate OnClosing;

        public TaskTab()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw, true);
            TaskViewerStatus = new TaskViewerStatus();
        }

        /// <summary>
        /// Position in the strip, 0-based in opening order; also the tab order.
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                TabIndex = value;
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Invalidate();
            }
        }

        public string TabToolTip
        {
            get { return tabToolTip; }
            set
            {
                tabToolTip = value;
                toolTip.SetToolTip(this, value);
            }
        }

        /// <summary>
        /// True once set for an added command, and while the text carries the unsaved mark (any other edit).
        /// </summary>
        public bool IsTaskUnSaved
        {
            get { return isTaskUnSaved || Text.EndsWith(AppConstants.Commons.UnSavedIndicator); }
            set { isTaskUnSaved = value; }
        }

        public bool HighlightNonCBSCommands { get; set; }

        public TaskViewerStatus TaskViewerStatus { get; set; }

        /// <summary>
        /// The tab's task. A tab in a strip activates once it holds both its task and its name, so a
        /// newly opened tab shows its task under its name.
        /// </summary>
        public Task Task
        {
            get { return task; }
            set
            {
                task = value;
                ActivateWhenNamed();
            }
        }

        private void ActivateWhenNamed()
        {
            if (!named && task != null && !string.IsNullOrEmpty(Text) && Parent is TaskTabPanel)
            {
                named = true;
                TabActivate();
            }
        }

        private TaskTabPanel Strip
        {
            get { return Parent as TaskTabPanel; }
        }

        /// <summary>
        /// Makes this tab the active one. The active tab is asked first (BeforeTabChanged) and a
        /// refusal leaves it active. Activating the active tab again raises OnTaskActivate again.
        /// </summary>
        public void TabActivate()
        {
            var strip = Strip;
            if (strip != null)
            {
                var current = strip.ActiveTasklabel;
                if (current != null && current != this && current.BeforeTabChanged != null
                    && !current.BeforeTabChanged(current))
                {
                    // Callers may have cleared its mark before asking for the switch.
                    current.IsActive = true;
                    return;
                }
                foreach (TaskTab tab in strip.Controls)
                {
                    tab.IsActive = false;
                }
                strip.ActiveTasklabel = this;
            }
            IsActive = true;
            if (OnTaskActivate != null)
            {
                OnTaskActivate(this);
            }
        }

        /// <summary>
        /// Asks the handler whether the tab may close; true when there is no handler.
        /// </summary>
        public bool RaiseClosing()
        {
            if (OnClosing == null)
            {
                return true;
            }
            return OnClosing(this);
        }

        /// <summary>
        /// Called before the tab leaves the strip: the tabs after it move down by one.
        /// </summary>
        public void UpdateTaskLabelIndexes()
        {
            var strip = Strip;
            if (strip == null)
            {
                return;
            }
            foreach (TaskTab tab in strip.Controls)
            {
                if (tab.Index > index)
                {
                    tab.Index = tab.Index - 1;
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var strip = Strip;
            if (strip != null && strip.IsDebugStarted)
            {
                return;
            }
            if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && CloseGlyphBounds.Contains(e.Location)))
            {
                RaiseClosing();
            }
            else if (e.Button == MouseButtons.Left && !isActive)
            {
                TabActivate();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
            ActivateWhenNamed();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            using (var fill = new SolidBrush(isActive ? ControlPaint.LightLight(BackColor) : BackColor))
            {
                g.FillRectangle(fill, ClientRectangle);
            }
            g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            using (var font = new Font(Font, isActive ? FontStyle.Bold : FontStyle.Regular))
            {
                var textBounds = new Rectangle(4, 0, CloseGlyphBounds.Left - 6, Height);
                TextRenderer.DrawText(g, Text, font, textBounds, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            var glyph = CloseGlyphBounds;
            using (var pen = new Pen(ForeColor, 1.5F))
            {
                g.DrawLine(pen, glyph.Left, glyph.Top, glyph.Right, glyph.Bottom);
                g.DrawLine(pen, glyph.Left, glyph.Bottom, glyph.Right, glyph.Top);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        private Rectangle CloseGlyphBounds
        {
            get { return new Rectangle(Width - CloseGlyphSize - 6, (Height - CloseGlyphSize) / 2, CloseGlyphSize, CloseGlyphSize); }
        }
    }
}
