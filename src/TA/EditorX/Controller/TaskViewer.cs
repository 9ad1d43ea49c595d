using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Automation.Common;
using Automation.Common.Objects;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;
using TA.CustomControls;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// Shows the active task in a normal (command list), expert (text) or visualize (drawing) view and
    /// edits its commands, with snapshot undo and redo kept per task. A tool strip on top switches the
    /// view and toggles debug, variable watch and snap images.
    /// </summary>
    public class TaskViewer : UserControl
    {
        public delegate void TaskUpdateHandler(TaskActions action);
        public delegate void StepHandler(int index);
        public delegate void ToggleHandler(bool on);

        private const int BoxStep = 70;
        private const string EditFailed = "Unable to edit the task";
        private static readonly ConditionalWeakTable<Task, History> histories = new ConditionalWeakTable<Task, History>();
        private static List<ICommand> clipboard = new List<ICommand>();
        private static ImageList iconList;
        private readonly NormalViewControl normalView = new NormalViewControl();
        private readonly ExpertViewControl expertView = new ExpertViewControl();
        private readonly VisualizeView visualView = new VisualizeView();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripButton[] viewButtons;
        private readonly ToolStripButton debugButton, watchButton, snapButton;
        private readonly List<ToolStripItem> editItems = new List<ToolStripItem>();
        private readonly ToolStripItem breakPointItem;
        private readonly BackgroundWorker avatarWorker = new BackgroundWorker();
        private Task task;
        private ViewModes mode = ViewModes.Normal;
        private bool readOnly, breakPointsEnabled, reloadAvatars;
        private Image[] avatars = new Image[0];

        public TaskViewer()
        {
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            viewButtons = Enumerable.Range(0, 3).Select(i => AddButton(((ViewModes)i).ToString(), () => SwitchTo((ViewModes)i))).ToArray();
            toolStrip.Items.Add(new ToolStripSeparator());
            debugButton = AddButton("Debug", () => OnDebugEnabled?.Invoke(!debugButton.Checked));
            // The editor's handlers flip the state they are given, so the current state goes out.
            watchButton = AddButton("Watch", () => OnEnableDisableVarWatch?.Invoke(watchButton.Checked));
            snapButton = AddButton("Snap images", () =>
            {
                OnEnableDisableSnapImage?.Invoke(snapButton.Checked);
                snapButton.Checked = !snapButton.Checked;
            });
            viewButtons[0].Checked = watchButton.Checked = true;

            var list = normalView.List;
            var menu = new ContextMenuStrip();
            editItems.Add(menu.Items.Add("Edit", null, Handler(EditFailed, EditSelected)));
            menu.Items.Add("Copy", null, Handler(EditFailed, Copy));
            editItems.Add(menu.Items.Add("Duplicate", null, Handler(EditFailed, Duplicate)));
            editItems.Add(menu.Items.Add("Delete", null, Handler(EditFailed, Delete)));
            editItems.Add(menu.Items.Add("Paste", null, Handler(EditFailed, Paste)));
            editItems.Add(menu.Items.Add("Disable/Enable", null, Handler(EditFailed, () => ToggleFlag(false))));
            breakPointItem = menu.Items.Add("Toggle Breakpoint", null, Handler(EditFailed, () => ToggleFlag(true)));
            menu.Items.Add("Run from this step", null, Handler(EditFailed, RunFromThisStep));
            menu.Opening += (s, e) =>
            {
                breakPointItem.Visible = breakPointsEnabled;
                editItems.ForEach(i => i.Enabled = !readOnly);
            };
            list.ContextMenuStrip = menu;
            list.DoubleClick += Handler(EditFailed, EditSelected);
            list.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Delete) Handler(EditFailed, Delete)(s, e);
            };
            list.AllowDrop = true;
            list.DragOver += (s, e) => e.Effect = !readOnly && e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None;
            list.DragDrop += OnListDragDrop;

            expertView.CommandsEdited += OnExpertCommandsEdited;
            normalView.VariableManager.Changed += (s, e) => RaiseUpdate(TaskActions.CommandEdited);
            normalView.VariableManager.Dock = DockStyle.Bottom;
            normalView.VariableManager.Height = 150;
            normalView.VariableManager.Visible = false;
            normalView.Dock = expertView.Dock = visualView.Dock = DockStyle.Fill;
            expertView.Visible = visualView.Visible = false;
            visualView.Paint += PaintTask;
            avatarWorker.WorkerSupportsCancellation = true;
            avatarWorker.DoWork += LoadAvatars;
            avatarWorker.RunWorkerCompleted += OnAvatarsLoaded;
            Controls.AddRange(new Control[] { normalView, expertView, visualView, normalView.VariableManager, toolStrip });
        }

        public event TaskUpdateHandler OnTaskUpdate;
        public event StepHandler OnRunFromStep;
        public event ToggleHandler OnDebugEnabled;
        public event ToggleHandler OnEnableDisableSnapImage;
        public event ToggleHandler OnEnableDisableVarWatch;
        public event ToggleHandler OnVisualizeChanged;
        /// <summary>A command tree node dropped on the list; the row under it is selected first.</summary>
        public event NodeHandler OnCommandDropped;

        public int Id { get; set; }

        public bool IsSaved { get; set; }

        public ExpertViewControl ExpertView
        {
            get { return expertView; }
        }

        public NormalViewControl NormalView
        {
            get { return normalView; }
        }

        /// <summary>The task shown in every view; null clears them.</summary>
        public Task Task
        {
            get { return task; }
            set
            {
                task = value;
                normalView.VariableManager.Variables = value == null ? null : value.Variables;
                if (value == null) EmptyVisualizeView();
                RefreshViews(true);
            }
        }

        public bool IsExpert
        {
            get { return mode == ViewModes.Expert; }
            set { ApplyMode(value ? ViewModes.Expert : mode == ViewModes.Expert ? ViewModes.Normal : mode); }
        }

        public bool IsVisualize
        {
            get { return mode == ViewModes.Visualize; }
            set { ApplyMode(value ? ViewModes.Visualize : mode == ViewModes.Visualize ? ViewModes.Normal : mode); }
        }

        /// <summary>The checked names of the watch list (the same list serves the expert view).</summary>
        public string[] WatchVariables
        {
            get { return normalView.WatchVariables; }
        }

        private List<ICommand> SelectedCommands
        {
            get { return task == null ? new List<ICommand>() : normalView.SelectedIndexes.Select(i => task.Commands[i]).ToList(); }
        }

        private static ImageList IconList
        {
            get { return iconList ?? (iconList = new TaskController().GetGlobalIconList()); }
        }

        public void UpdateWatchVariableValues(SerializableDictionary<string, string> values)
        {
            normalView.UpdateWatchVariableValues(values);
        }

        public TaskViewerStatus GetTaskViewerStatus()
        {
            return new TaskViewerStatus { ViewMode = mode, Task = task, SelectedIndexCollection = normalView.SelectedIndexes };
        }

        public void SetTaskviewer(TaskViewerStatus status)
        {
            if (status == null) return;
            ApplyMode(status.ViewMode);
            normalView.SelectRows(status.SelectedIndexCollection);
        }

        public void SetFocus()
        {
            (mode == ViewModes.Expert ? expertView.Box : mode == ViewModes.Normal ? normalView.List : (Control)visualView).Focus();
        }

        /// <summary>Shows the task just set from a file.</summary>
        public void OpenTask()
        {
            RefreshViews(true);
        }

        public void ResetTaskViewer()
        {
            Task = null;
            ApplyMode(ViewModes.Normal);
        }

        /// <summary>Writes the task's commands into the expert view again.</summary>
        public void ResetExpertView()
        {
            expertView.ShowCommands(task == null ? null : task.Commands);
        }

        public void RefreshList()
        {
            normalView.Fill(task);
            visualView.Invalidate();
        }

        /// <summary>Marks the command the player is at and scrolls to it.</summary>
        public void RefreshDebugLine(int index)
        {
            normalView.DebugLine = index;
            normalView.Fill(task);
            if (index >= 0 && index < normalView.List.Items.Count) normalView.List.EnsureVisible(index);
        }

        /// <summary>
        /// Saves the task, asking for a file name when it has none. Returns "" on success, else why not
        /// (shown here too when showMessages is true).
        /// </summary>
        public string SaveTask(bool showMessages, Task task)
        {
            var path = task.FilePath;
            var result = AppConstants.msg_TaskNotSaved;
            if (IsExpert && !ExpertView.ValidSyntax)
            {
                // Invalid expert text is refused rather than saving the commands it stands for.
                path = null;
                result = ControllerConstants.SwitchingErrorMessage;
            }
            else if (string.IsNullOrEmpty(path))
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.Filter = string.Format("{0} (*.{1})|*.{1}", Routines.GetProductName(false), EnvironmentVariables.EXT_TASKFILE);
                    dialog.DefaultExt = EnvironmentVariables.EXT_TASKFILE;
                    dialog.InitialDirectory = Path.Combine(Routines.GetApplicationPath(), "Tasks");
                    path = dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
                }
            }
            if (path != null) result = task.Save(path);
            if (result.Length == 0) IsSaved = true;
            else if (showMessages)
                MessageBox.Show(result, AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return result;
        }

        /// <summary>Adds a catalogue command after the selected one (at the end when none is selected).</summary>
        public void AddCommand(string commandId, string idElementCode, string nettCommand)
        {
            if (task == null || readOnly || (IsExpert && !expertView.ValidSyntax)) return;
            var command = TaskController.CreateCommand(commandId, idElementCode, nettCommand);
            if (command != null) Insert(new List<ICommand> { command });
        }

        public void Copy()
        {
            if (SelectedCommands.Count > 0) clipboard = CloneAll(SelectedCommands);
        }

        public void Duplicate()
        {
            if (!readOnly && SelectedCommands.Count > 0) Insert(CloneAll(SelectedCommands));
        }

        public void Paste()
        {
            if (task != null && !readOnly && clipboard.Count > 0) Insert(CloneAll(clipboard));
        }

        public void Delete()
        {
            var selected = normalView.SelectedIndexes;
            if (task == null || readOnly || selected.Count == 0) return;
            Snapshot();
            for (var i = selected.Count - 1; i >= 0; i--) task.Commands.RemoveAt(selected[i]);
            RefreshViews(true);
            normalView.SelectRows(new List<int> { Math.Min(selected[0], task.Commands.Count - 1) });
            RaiseUpdate(TaskActions.CommandDeleted);
        }

        /// <summary>Undo (true) or redo (false) the last change of the command list.</summary>
        public void HandleUndoRedoAction(bool undo)
        {
            if (task == null || readOnly) return;
            var history = histories.GetValue(task, t => new History());
            var from = undo ? history.Undo : history.Redo;
            if (from.Count == 0) return;
            (undo ? history.Redo : history.Undo).Push(CloneAll(task.Commands));
            task.Commands.Clear();
            task.Commands.AddRange(from.Pop());
            RefreshViews(true);
            RaiseUpdate(TaskActions.CommandEdited);
        }

        public void RunFromThisStep()
        {
            var selected = normalView.SelectedIndexes;
            if (selected.Count > 0) OnRunFromStep?.Invoke(selected[0]);
        }

        public void DisplayVariableManager()
        {
            if (task == null) return;
            using (var form = NewDialog("Variable Manager"))
            {
                var manager = new VariableManager { Dock = DockStyle.Fill, WatchEnabled = false, Variables = task.Variables };
                manager.Changed += (s, e) => RaiseUpdate(TaskActions.CommandEdited);
                form.Controls.Add(manager);
                manager.BringToFront();
                form.ShowDialog(this);
            }
            normalView.VariableManager.Variables = task.Variables;
        }

        public void DisplayAvatarManager()
        {
            if (task == null) return;
            using (var form = NewDialog("Avatar Manager"))
            {
                var list = new ListView { Dock = DockStyle.Fill, View = View.LargeIcon, LargeImageList = IconList };
                for (var i = 0; i < task.Commands.Count; i++)
                {
                    var command = task.Commands[i];
                    list.Items.Add((i + 1) + ". " + NormalViewControl.Title(command), TaskController.GetImageIndex(command));
                }
                form.Controls.Add(list);
                list.BringToFront();
                form.ShowDialog(this);
            }
        }

        public bool IsAvatarLoading()
        {
            return avatarWorker.IsBusy;
        }

        public void StopAvatarLoading()
        {
            reloadAvatars = false;
            if (avatarWorker.IsBusy) avatarWorker.CancelAsync();
        }

        public void EmptyVisualizeView()
        {
            StopAvatarLoading();
            avatars = new Image[0];
            visualView.Invalidate();
        }

        /// <summary>While a player is connected the commands cannot be edited.</summary>
        public void EnableDisableNormalView(bool clientConnected)
        {
            readOnly = clientConnected;
            expertView.Box.ReadOnly = clientConnected;
        }

        /// <summary>Shows or hides the debug panel with the watch list.</summary>
        public void EnableDisableDebug(bool on)
        {
            normalView.VariableManager.Visible = on;
            debugButton.Checked = on;
        }

        public void EnableDisableBreakPoints(bool on)
        {
            breakPointsEnabled = on;
        }

        public void EnableDisableVarWatch(bool on)
        {
            normalView.VariableManager.WatchEnabled = on;
            watchButton.Checked = on;
        }

        public void HighlightNonCBSCommand(bool on)
        {
            normalView.HighlightNonCbs = on;
            normalView.Fill(task);
        }

        private static List<ICommand> CloneAll(IEnumerable<ICommand> commands)
        {
            return commands.Select(c => c.Clone()).ToList();
        }

        private static EventHandler Handler(string whatFailed, Action action)
        {
            return NameValueDialog.Handler(whatFailed, action);
        }

        private Form NewDialog(string title)
        {
            var form = new Form { Text = title, Size = new Size(480, 340), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            form.Controls.Add(close);
            form.CancelButton = close;
            return form;
        }

        private ToolStripButton AddButton(string text, Action action)
        {
            var button = new ToolStripButton(text);
            button.Click += Handler("Unable to apply " + text, action);
            toolStrip.Items.Add(button);
            return button;
        }

        private void SwitchTo(ViewModes newMode)
        {
            if (IsExpert && !expertView.ValidSyntax)
                MessageBox.Show(ControllerConstants.SwitchingErrorMessage, Routines.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else ApplyMode(newMode);
        }

        private void ApplyMode(ViewModes newMode)
        {
            var old = mode;
            mode = newMode;
            if (newMode == ViewModes.Expert && old != ViewModes.Expert) ResetExpertView();
            var views = new Control[] { normalView, expertView, visualView };
            for (var i = 0; i < views.Length; i++) views[i].Visible = viewButtons[i].Checked = i == (int)newMode;
            if (newMode != ViewModes.Visualize) StopAvatarLoading();
            else if (old != ViewModes.Visualize) StartAvatarLoading();
            if ((old == ViewModes.Visualize) != (newMode == ViewModes.Visualize))
                OnVisualizeChanged?.Invoke(newMode == ViewModes.Visualize);
        }

        private void RefreshViews(bool expertToo)
        {
            normalView.Fill(task);
            if (expertToo) ResetExpertView();
            visualView.AutoScrollMinSize = new Size(300, task == null ? 0 : task.Commands.Count * BoxStep + 20);
            if (mode == ViewModes.Visualize) StartAvatarLoading();
            visualView.Invalidate();
        }

        private void RaiseUpdate(TaskActions action)
        {
            IsSaved = false;
            OnTaskUpdate?.Invoke(action);
        }

        private void Snapshot()
        {
            var history = histories.GetValue(task, t => new History());
            history.Undo.Push(CloneAll(task.Commands));
            history.Redo.Clear();
        }

        private void Insert(List<ICommand> commands)
        {
            Snapshot();
            var selected = normalView.SelectedIndexes;
            var at = selected.Count == 0 ? task.Commands.Count : selected.Last() + 1;
            task.Commands.InsertRange(at, commands);
            RefreshViews(true);
            normalView.SelectRows(Enumerable.Range(at, commands.Count).ToList());
            RaiseUpdate(TaskActions.CommandAdded);
        }

        private void EditSelected()
        {
            var command = SelectedCommands.FirstOrDefault();
            if (command == null || readOnly) return;
            var rows = command.Parameters.Keys.Cast<string>().Where(k => !(command.Parameters[k] is Image))
                .Select(k => new KeyValuePair<string, string>(k, command.Parameters[k] as string));
            var edited = NameValueDialog.Show(this, NormalViewControl.Title(command), rows, false);
            if (edited == null) return;
            Snapshot();
            edited.ForEach(row => command.SetParameter(row.Key, row.Value));
            RefreshViews(true);
            RaiseUpdate(TaskActions.CommandEdited);
        }

        /// <summary>Flips the breakpoint (or the disabled flag) of the selected commands.</summary>
        private void ToggleFlag(bool breakPoint)
        {
            var selected = SelectedCommands;
            if (selected.Count == 0 || (readOnly && !breakPoint)) return;
            if (!breakPoint) Snapshot();
            var value = breakPoint ? !selected[0].HasBreakPoint : !selected[0].IsDisabled;
            foreach (var command in selected)
            {
                if (breakPoint) command.HasBreakPoint = value;
                else command.IsDisabled = value;
            }
            RefreshViews(true);
            if (breakPoint && normalView.IsDebugStarted) normalView.BreakAddedButNotSaved = true;
            else RaiseUpdate(TaskActions.CommandEdited);
        }

        private void OnExpertCommandsEdited(List<ICommand> commands)
        {
            if (task == null || ExpertViewControl.ToText(commands) == ExpertViewControl.ToText(task.Commands)) return;
            Snapshot();
            task.Commands.Clear();
            task.Commands.AddRange(commands);
            RefreshViews(false);
            RaiseUpdate(TaskActions.CommandEdited);
        }

        private void OnListDragDrop(object sender, DragEventArgs e)
        {
            try
            {
                NormalViewControl.frmitemDrag.Visible = false;
                var node = (TreeNode)e.Data.GetData(typeof(TreeNode));
                var point = normalView.List.PointToClient(new Point(e.X, e.Y));
                var item = normalView.List.GetItemAt(point.X, point.Y);
                normalView.SelectRows(item == null ? new List<int>() : new List<int> { item.Index });
                if (node != null) OnCommandDropped?.Invoke(node);
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to drop the command", string.Empty, ex);
            }
        }

        private void StartAvatarLoading()
        {
            avatars = new Image[0];
            if (task == null) return;
            if (avatarWorker.IsBusy)
            {
                reloadAvatars = true;
                avatarWorker.CancelAsync();
                return;
            }
            avatarWorker.RunWorkerAsync(new object[] { task.Commands.ToArray(), IconList });
        }

        private void LoadAvatars(object sender, DoWorkEventArgs e)
        {
            var args = (object[])e.Argument;
            var commands = (ICommand[])args[0];
            var icons = (ImageList)args[1];
            var result = new Image[commands.Length];
            for (var i = 0; i < commands.Length; i++)
            {
                if (avatarWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                var index = TaskController.GetImageIndex(commands[i]);
                if (index >= 0 && index < icons.Images.Count) result[i] = icons.Images[index];
            }
            e.Result = result;
        }

        private void OnAvatarsLoaded(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to load the command images", string.Empty, e.Error);
            else if (!e.Cancelled)
            {
                avatars = (Image[])e.Result;
                visualView.Invalidate();
            }
            if (reloadAvatars)
            {
                reloadAvatars = false;
                if (mode == ViewModes.Visualize) StartAvatarLoading();
            }
        }

        /// <summary>Draws each command as a box with its image and name, arrows between them.</summary>
        private void PaintTask(object sender, PaintEventArgs e)
        {
            if (task == null) return;
            var g = e.Graphics;
            g.TranslateTransform(visualView.AutoScrollPosition.X, visualView.AutoScrollPosition.Y);
            using (var arrow = new Pen(Color.SteelBlue, 2) { CustomEndCap = new AdjustableArrowCap(4, 4) })
            {
                for (var i = 0; i < task.Commands.Count; i++)
                {
                    var command = task.Commands[i];
                    var box = new Rectangle(20, 10 + i * BoxStep, 260, 44);
                    g.FillRectangle(command.IsDisabled ? Brushes.Gainsboro : Brushes.White, box);
                    g.DrawRectangle(Pens.SteelBlue, box);
                    if (i < avatars.Length && avatars[i] != null) g.DrawImage(avatars[i], box.X + 6, box.Y + 6, 32, 32);
                    g.DrawString((i + 1) + ". " + NormalViewControl.Title(command), Font, Brushes.Black, box.X + 44, box.Y + 14);
                    if (i > 0)
                        g.DrawLine(arrow, box.X + box.Width / 2, box.Y - BoxStep + 44, box.X + box.Width / 2, box.Y - 2);
                }
            }
        }

        private class History
        {
            public readonly Stack<List<ICommand>> Undo = new Stack<List<ICommand>>();
            public readonly Stack<List<ICommand>> Redo = new Stack<List<ICommand>>();
        }

        private class VisualizeView : Panel
        {
            public VisualizeView()
            {
                DoubleBuffered = true;
                AutoScroll = true;
                BackColor = Color.White;
                Scroll += (s, e) => Invalidate();
            }
        }
    }
}
