using System.Collections.Generic;
using Automation.Core.TaskModel;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// How the task viewer shows a task.
    /// </summary>
    public enum ViewModes
    {
        Normal,
        Expert,
        Visualize
    }

    /// <summary>
    /// What the task viewer showed for a tab (view mode and selected commands), kept on the tab
    /// while another tab is active.
    /// </summary>
    public class TaskViewerStatus
    {
        public TaskViewerStatus()
        {
            SelectedIndexCollection = new List<int>();
        }

        public ViewModes ViewMode { get; set; }

        public Task Task { get; set; }

        public List<int> SelectedIndexCollection { get; set; }
    }
}
