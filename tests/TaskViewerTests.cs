using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;
using TA.EditorX.Controller;
using Xunit;

namespace TaskEditor.Tests
{
    /// <summary>
    /// The task viewer as TaskEditor drives it: AddCommand, undo and redo, the expert view's ValidSyntax,
    /// the tab status and the non-CBS highlight.
    /// </summary>
    public class TaskViewerTests
    {
        private readonly List<TaskActions> updates = new List<TaskActions>();

        private TaskViewer Shown(Form form, params string[] commandIds)
        {
            var viewer = new TaskViewer { Dock = DockStyle.Fill };
            viewer.OnTaskUpdate += a => updates.Add(a);
            form.Controls.Add(viewer);
            form.Show();
            var task = new Task();
            task.Commands.AddRange(commandIds.Select(id => (ICommand)TaskController.CreateCommand(id, "", "")));
            viewer.Task = task;
            return viewer;
        }

        private static string[] Ids(TaskViewer viewer)
        {
            return viewer.Task.Commands.Select(c => c.Id + "." + c.Action).ToArray();
        }

        [Fact]
        public void AddCommandLandsAfterSelectionAndUndoRedoFollow()
        {
            using (var form = new Form())
            {
                var viewer = Shown(form, "Delay", "Message");
                viewer.NormalView.SelectRows(new List<int> { 0 });
                viewer.AddCommand("Window", "Close", "");
                Assert.Equal(new[] { "Delay.Delay", "Window.Close", "Message.Message" }, Ids(viewer));
                Assert.Equal(new[] { 1 }, viewer.NormalView.SelectedIndexes);
                Assert.Equal(new[] { TaskActions.CommandAdded }, updates.ToArray());

                viewer.AddCommand("NoSuchCommand", "", "");
                Assert.Equal(3, viewer.Task.Commands.Count);
                viewer.NormalView.SelectRows(null);
                viewer.AddCommand("Loop", "", "2");
                Assert.Equal("Loop.End", Ids(viewer)[3]);

                viewer.HandleUndoRedoAction(true);
                viewer.HandleUndoRedoAction(true);
                Assert.Equal(new[] { "Delay.Delay", "Message.Message" }, Ids(viewer));
                viewer.HandleUndoRedoAction(false);
                Assert.Equal(3, viewer.Task.Commands.Count);
                viewer.HandleUndoRedoAction(true);
                Assert.Equal(2, viewer.Task.Commands.Count);
                Assert.Equal(TaskActions.CommandEdited, updates.Last());

                // A new change clears what could be redone.
                viewer.NormalView.SelectRows(new List<int> { 0 });
                viewer.Delete();
                Assert.Equal(TaskActions.CommandDeleted, updates.Last());
                viewer.HandleUndoRedoAction(false);
                Assert.Equal(new[] { "Message.Message" }, Ids(viewer));
                viewer.HandleUndoRedoAction(true);
                Assert.Equal(new[] { "Delay.Delay", "Message.Message" }, Ids(viewer));
            }
        }

        [Fact]
        public void ExpertTextDrivesCommandsOnlyWhileValid()
        {
            using (var form = new Form())
            {
                var viewer = Shown(form, "Delay");
                viewer.Task.Commands[0].HasBreakPoint = true;
                viewer.Task.Commands[0].SetParameter("Seconds", "say \"hi\"\nnow");
                viewer.IsExpert = true;
                Assert.Equal("Delay Delay \"Delay\" \"System\" breakpoint Seconds=\"say \\\"hi\\\"\\nnow\"\r\n", viewer.ExpertView.Text);

                viewer.ExpertView.Text = "Delay Delay \"Delay\" \"System\" Seconds=\"2\"\r\nWindow Open \"Open Window\" \"Windows\" disabled Title=\"a b\"";
                Assert.True(viewer.ExpertView.ValidSyntax);
                Assert.Equal(new[] { "Delay.Delay", "Window.Open" }, Ids(viewer));
                Assert.Equal("2", viewer.Task.Commands[0].Parameters["Seconds"]);
                Assert.False(viewer.Task.Commands[0].HasBreakPoint);
                Assert.True(viewer.Task.Commands[1].IsDisabled);
                Assert.Equal("a b", viewer.Task.Commands[1].Parameters["Title"]);
                Assert.Equal(new[] { TaskActions.CommandEdited }, updates.ToArray());

                foreach (var bad in new[] { "Delay Delay \"Delay\"", "Delay Delay \"D\" \"S\" Seconds=\"2", "Delay Delay \"D\" \"S\" bogus" })
                {
                    viewer.ExpertView.Text = bad;
                    Assert.False(viewer.ExpertView.ValidSyntax);
                    Assert.Equal(2, viewer.Task.Commands.Count);
                }
                Assert.Single(updates);

                viewer.ResetExpertView();
                Assert.True(viewer.ExpertView.ValidSyntax);
                Assert.StartsWith("Delay Delay \"Delay\" \"System\" Seconds=\"2\"", viewer.ExpertView.Text);
            }
        }

        [Fact]
        public void StatusKeepsViewModeAndSelection()
        {
            using (var form = new Form())
            {
                var visualize = new List<bool>();
                var viewer = Shown(form, "Delay", "Message", "CopyFile");
                viewer.OnVisualizeChanged += on => visualize.Add(on);
                viewer.NormalView.SelectRows(new List<int> { 1, 2 });
                viewer.IsVisualize = true;
                var status = viewer.GetTaskViewerStatus();
                Assert.Equal(ViewModes.Visualize, status.ViewMode);
                Assert.Equal(new[] { 1, 2 }, status.SelectedIndexCollection);
                Assert.Same(viewer.Task, status.Task);

                viewer.IsExpert = true;
                Assert.False(viewer.IsVisualize);
                Assert.Equal(new[] { true, false }, visualize);
                viewer.NormalView.SelectRows(null);

                viewer.SetTaskviewer(null);
                viewer.SetTaskviewer(status);
                Assert.True(viewer.IsVisualize);
                Assert.False(viewer.IsExpert);
                Assert.Equal(new[] { 1, 2 }, viewer.NormalView.SelectedIndexes);
                viewer.StopAvatarLoading();
            }
        }

        [Fact]
        public void HighlightMarksOnlyNonCbsCommands()
        {
            using (var form = new Form())
            {
                var viewer = Shown(form, "Delay", "Window", "Keystrokes");
                var list = viewer.NormalView.List;
                viewer.HighlightNonCBSCommand(true);
                Assert.NotEqual(NormalViewControl.HighlightColor, list.Items[0].BackColor);
                Assert.Equal(NormalViewControl.HighlightColor, list.Items[1].BackColor);
                Assert.Equal(NormalViewControl.HighlightColor, list.Items[2].BackColor);
                viewer.RefreshList();
                Assert.Equal(NormalViewControl.HighlightColor, list.Items[1].BackColor);
                viewer.HighlightNonCBSCommand(false);
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.NotEqual(NormalViewControl.HighlightColor, i.BackColor));
            }
        }
    }
}
