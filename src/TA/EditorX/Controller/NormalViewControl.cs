using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Automation.Common.Objects;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// The normal view: one row per command with its number, name and parameters. The number column
    /// marks a breakpoint with "●" and the current debug line with "►"; disabled commands are grey.
    /// </summary>
    public class NormalViewControl : UserControl
    {
        /// <summary>Shown beside the cursor while a command is dragged from the command tree.</summary>
        public static readonly DragLabelForm frmitemDrag = new DragLabelForm();

        internal static readonly Color HighlightColor = Color.LightSalmon;
        internal static readonly Color DebugLineColor = Color.Gold;
        internal readonly ListView List = new ListView();
        internal bool HighlightNonCbs;
        internal int DebugLine = -1;
        private Task task;
        private bool isDebugStarted;

        public NormalViewControl()
        {
            List.Dock = DockStyle.Fill;
            List.View = View.Details;
            List.FullRowSelect = true;
            List.HideSelection = false;
            List.Columns.Add("#", 60);
            List.Columns.Add("Command", 160);
            List.Columns.Add("Parameters", 420);
            Controls.Add(List);
            VariableManager = new VariableManager();
        }

        /// <summary>The watch list of the debug view (placed by the TaskViewer).</summary>
        public VariableManager VariableManager { get; private set; }

        /// <summary>Set when breakpoints changed while a debug session runs.</summary>
        public bool BreakAddedButNotSaved { get; set; }

        /// <summary>True while a debug session runs; setting false removes the debug line mark.</summary>
        public bool IsDebugStarted
        {
            get { return isDebugStarted; }
            set
            {
                isDebugStarted = value;
                if (!value)
                {
                    DebugLine = -1;
                    Fill(task);
                }
            }
        }

        public string[] WatchVariables
        {
            get { return VariableManager.WatchedNames; }
        }

        public void UpdateWatchVariableValues(SerializableDictionary<string, string> values)
        {
            VariableManager.ShowValues(values);
        }

        internal List<int> SelectedIndexes
        {
            get { return List.SelectedIndices.Cast<int>().OrderBy(i => i).ToList(); }
        }

        internal static string Title(ICommand command)
        {
            return string.IsNullOrEmpty(command.Name) ? command.Id : command.Name;
        }

        /// <summary>Rebuilds the rows from the task, keeping the selected row numbers.</summary>
        internal void Fill(Task shown)
        {
            task = shown;
            var selected = SelectedIndexes;
            List.BeginUpdate();
            List.Items.Clear();
            for (var i = 0; task != null && i < task.Commands.Count; i++)
            {
                var command = task.Commands[i];
                var mark = (i == DebugLine ? "► " : "") + (command.HasBreakPoint ? "● " : "");
                var parameters = command.Parameters.Cast<DictionaryEntry>().Select(p => p.Key + "=" + p.Value);
                var item = new ListViewItem(new[] { mark + (i + 1), Title(command), string.Join(", ", parameters) });
                item.UseItemStyleForSubItems = true;
                if (command.IsDisabled) item.ForeColor = Color.Gray;
                if (i == DebugLine) item.BackColor = DebugLineColor;
                else if (HighlightNonCbs && !TaskController.IsCbsCommand(command)) item.BackColor = HighlightColor;
                List.Items.Add(item);
            }
            List.EndUpdate();
            SelectRows(selected);
        }

        internal void SelectRows(List<int> indexes)
        {
            List.SelectedIndices.Clear();
            if (indexes == null) return;
            foreach (var index in indexes.Where(i => i >= 0 && i < List.Items.Count)) List.Items[index].Selected = true;
            if (List.SelectedIndices.Count > 0)
            {
                List.Items[List.SelectedIndices[0]].Focused = true;
                List.EnsureVisible(List.SelectedIndices[0]);
            }
        }
    }

    /// <summary>A small borderless window showing a text beside the cursor during a drag.</summary>
    public class DragLabelForm : Form
    {
        private readonly Label label = new Label();

        public DragLabelForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.LightYellow;
            Size = new Size(160, 20);
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(label);
        }

        public string LabelText
        {
            get { return label.Text; }
            set
            {
                label.Text = value;
                Width = TextRenderer.MeasureText(value ?? "", label.Font).Width + 10;
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}
