using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Automation.Common;
using TA.CustomControls;
using TA.EditorX.Controller;
using Xunit;
using static TaskEditor.Tests.EditorHost;

namespace TaskEditor.Tests
{
    /// <summary>The editor's jobs, driven through TaskEditor as Main builds it.</summary>
    public class EditorTests
    {
        private const string Delay = "Id='Delay' Action='Delay' Name='Delay' Group='System'";

        [Fact]
        public void StartFillsBrowserTaskListAndOpensAnEmptyTaskUnlicensed()
        {
            WriteTask("listed", "", Delay);
            var logBefore = File.Exists(Log.FilePath) ? File.ReadAllText(Log.FilePath) : "";
            var editor = Start();
            try
            {
                var panels = Get<FlowLayoutPanel>(editor, "categoryPanel").Controls.OfType<CatagoryViewControl>().ToList();
                Assert.Equal(new[] { "Control Flow", "Files", "Variables", "Windows", "Keyboard and Mouse" }, panels.Select(p => p.CategoryName));
                Assert.Equal(5, Get<TreeView>(editor, "commandTree").Nodes.Count);
                Assert.Contains("listed", Get<TreeView>(editor, "taskTree").Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(8, Get<TreeView>(editor, "navigationTree").Nodes["NodeDebug"].Nodes.Count);
                Assert.Equal("Task - 1", Tabs(editor).ActiveTasklabel.Text);
                Assert.Empty(Viewer(editor).Task.Commands);
                Assert.Equal("Task Editor - Task - 1 [ 1.0 ]", editor.Text);
                Assert.False(Get<bool>(editor, "isLicensed"));
                Assert.Equal(logBefore, File.Exists(Log.FilePath) ? File.ReadAllText(Log.FilePath) : "");
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void NewTasksAreNumberedAfterTheHighest()
        {
            var editor = Start();
            try
            {
                Tabs(editor).ActiveTasklabel.Text = "Task - 4*";
                Call(editor, "OpenPrimaryPage", null, null);
                Call(editor, "OpenSecondaryPage", null, null);
                Assert.Equal(new[] { "Task - 4*", "Task - 5", "Task - 6" }, Tabs(editor).Controls.Cast<Control>().Select(c => c.Text));
                Assert.Same(Tabs(editor).ActiveTasklabel.Task, Viewer(editor).Task);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void OpeningTasksAnswersEachKindOfFile()
        {
            var good = WriteTask("good", "", Delay, "Id='Message' Action='Message' Name='Message Box' Group='System' Disabled='true'");
            var locked = WriteTask("locked", "Password='" + Automation.Core.TaskModel.Task.HashPassword("secret") + "'", Delay);
            var wrong = Path.Combine(TasksFolder, "wrong.task");
            File.WriteAllText(wrong, "<Other />");
            var corrupt = Path.Combine(TasksFolder, "corrupt.task");
            File.WriteAllText(corrupt, "plain text");
            var editor = Start();
            try
            {
                Assert.True((bool)Call(editor, "OpenTaskTab", "good", false, good));
                Assert.Equal("good", Tabs(editor).ActiveTasklabel.Text);
                Assert.True(Viewer(editor).Task.Commands[1].IsDisabled);
                Assert.False(Tabs(editor).ActiveTasklabel.IsTaskUnSaved);
                Assert.True((bool)Call(editor, "OpenTaskTab", "good", false, good));
                Assert.Equal(2, Tabs(editor).Controls.Count);

                using (var answer = Answer(DialogResult.OK))
                {
                    Assert.False((bool)Call(editor, "OpenTaskTab", "corrupt", false, corrupt));
                    Assert.True((bool)Call(editor, "OpenTaskTab", "wrong", false, wrong));
                    Assert.Equal(2, answer.Captions.Count);
                }
                Assert.Equal(3, Tabs(editor).Controls.Count);

                using (var answer = Answer(DialogResult.OK))
                {
                    answer.Fill = form => { if (form.Controls.ContainsKey("password")) form.Controls["password"].Text = "wrong"; };
                    Assert.False((bool)Call(editor, "OpenTaskTab", "locked", false, locked));
                    answer.Fill = form => { if (form.Controls.ContainsKey("password")) form.Controls["password"].Text = "secret"; };
                    Assert.True((bool)Call(editor, "OpenTaskTab", "locked", false, locked));
                }
                Assert.Equal("locked", Tabs(editor).ActiveTasklabel.Text);
                Assert.False(Routines.IsValidAAPath(Path.Combine(Path.GetTempPath(), "outside.task")));
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void SavingWritesTheTaskAndMarksTheTabSaved()
        {
            var path = WriteTask("saved", "", Delay);
            var editor = Start();
            var debugMenu = Get<ToolStripMenuItem>(editor, "debugMenu");
            var runTask = Get<ToolStripMenuItem>(editor, "runTaskMenuItem");
            Func<bool> runTaskOffered = () => { debugMenu.ShowDropDown(); debugMenu.HideDropDown(); return runTask.Enabled; };
            try
            {
                Viewer(editor).AddCommand("Delay", "Delay", AppConstants.nettCmdID_Empty);
                Assert.False(runTaskOffered());
                Call(editor, "OpenTaskTab", "saved", false, path);
                Viewer(editor).AddCommand("Variable", "Set", AppConstants.nettCmdID_Empty);
                Assert.Equal("saved*", Tabs(editor).ActiveTasklabel.Text);
                Assert.False(runTaskOffered());
                Tabs(editor).ActiveTasklabel.TabActivate();
                Assert.EndsWith("saved*.task [ 1.0 ]", editor.Text);

                Call(editor, "SaveCurrentTask", null, null);
                Assert.Equal("saved", Tabs(editor).ActiveTasklabel.Text);
                Assert.False(Tabs(editor).ActiveTasklabel.IsTaskUnSaved);
                var reread = new Automation.Core.TaskModel.Task(path, Automation.Core.Shared.Enums.TaskOpenModes.Edit);
                Assert.Equal(new[] { "Delay", "Variable" }, reread.Commands.Select(c => c.Id));
                Assert.Equal("Set", reread.Commands[1].Action);
                Assert.True(runTaskOffered());
                using (var answer = Answer(DialogResult.OK))
                {
                    runTask.PerformClick();
                    Pump(() => Process.GetProcessesByName("ConsolePlayer").Length == 0);
                    Assert.Empty(answer.Captions);
                }

                File.SetAttributes(path, FileAttributes.ReadOnly);
                Viewer(editor).AddCommand("Delay", "Delay", AppConstants.nettCmdID_Empty);
                using (var answer = Answer(DialogResult.OK))
                {
                    Call(editor, "SaveCurrentTask", null, null);
                    Assert.Single(answer.Captions);
                }
                Assert.Equal(2, new Automation.Core.TaskModel.Task(path, Automation.Core.Shared.Enums.TaskOpenModes.Edit).Commands.Count);

                // Edited, not added to: still unsaved after a switch, and Save All writes both.
                File.SetAttributes(path, FileAttributes.Normal);
                var edited = new[] { WriteTask("edited1", "", Delay, Delay), WriteTask("edited2", "", Delay, Delay) };
                foreach (var file in edited)
                {
                    Call(editor, "OpenTaskTab", Path.GetFileNameWithoutExtension(file), false, file);
                    Viewer(editor).NormalView.SelectRows(new List<int> { 0 });
                    Viewer(editor).Delete();
                }
                var last = Tabs(editor).ActiveTasklabel;
                Tabs(editor).Controls.Cast<TaskTab>().First().TabActivate();
                last.TabActivate();
                Assert.True(Get<ToolStripMenuItem>(editor, "saveMenuItem").Enabled);
                using (Answer(DialogResult.Cancel))
                    Get<ToolStripMenuItem>(editor, "saveAllMenuItem").PerformClick();
                Assert.All(edited, file => Assert.Single(new Automation.Core.TaskModel.Task(file, Automation.Core.Shared.Enums.TaskOpenModes.Edit).Commands));
            }
            finally
            {
                File.SetAttributes(path, FileAttributes.Normal);
                Exit(editor);
            }
        }

        [Fact]
        public void ClosingAnUnsavedTabAsksAndClosingTheWindowHides()
        {
            var editor = Start();
            try
            {
                Viewer(editor).AddCommand("Delay", "Delay", AppConstants.nettCmdID_Empty);
                var tab = Tabs(editor).ActiveTasklabel;
                using (Answer(DialogResult.Cancel))
                    Assert.False(tab.RaiseClosing());
                Assert.Contains(tab, Tabs(editor).Controls.Cast<TaskTab>());
                Call(editor, "OpenPrimaryPage", null, null);
                tab.TabActivate();
                using (Answer(DialogResult.No))
                    Assert.True(tab.RaiseClosing());
                Assert.DoesNotContain(tab, Tabs(editor).Controls.Cast<TaskTab>());
                Assert.Same(Tabs(editor).ActiveTasklabel.Task, Viewer(editor).Task);

                editor.Close();
                Assert.False(editor.Visible);
                Assert.False(editor.IsDisposed);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void SwitchingTabsShowsEachTaskInItsViewMode()
        {
            var first = WriteTask("first", "", Delay);
            var editor = Start();
            try
            {
                Call(editor, "OpenTaskTab", "first", false, first);
                var firstTab = Tabs(editor).ActiveTasklabel;
                Viewer(editor).IsExpert = true;
                var emptyTab = Tabs(editor).Controls.Cast<TaskTab>().First();
                emptyTab.TabActivate();
                Assert.False(Viewer(editor).IsExpert);
                Assert.Same(emptyTab.Task, Viewer(editor).Task);

                Call(editor, "OnTabMouseWheel", null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                Assert.Same(firstTab, Tabs(editor).ActiveTasklabel);
                Assert.True(Viewer(editor).IsExpert);
                Assert.Same(firstTab.Task, Viewer(editor).Task);

                emptyTab.TaskViewerStatus = null;
                emptyTab.TabActivate();
                Assert.False(Viewer(editor).IsExpert);
                Assert.Same(emptyTab.Task, Viewer(editor).Task);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void ViewModeBoxSwitchesBrowserAndResizeKeepsLayout()
        {
            var editor = Start();
            try
            {
                var box = Get<ViewModeBox>(editor, "viewModeBox");
                box.SelectedItem = box.TaskTreeTabSelector;
                Assert.False(Get<FlowLayoutPanel>(editor, "categoryPanel").Visible);
                Assert.True(Get<TreeView>(editor, "commandTree").Visible);

                editor.Height += 100;
                var viewer = Get<Panel>(editor, "viewerPanel");
                Assert.Equal(viewer.Height - 2, Get<TreeView>(editor, "commandTree").Height);
                Assert.Equal(Get<Panel>(editor, "toolbarPanel").Height - 5, Get<Panel>(editor, "radioPanel").Height);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void SecondStartHandsItsCommandLineToTheRunningEditor()
        {
            var path = WriteTask("passed", "", Delay);
            var editor = Start();
            try
            {
                SingleInstanceApplication.Start(new[] { "TaskEditor.exe" });
                Assert.False(SingleInstanceApplication.Start(new[] { "TaskEditor.exe", path }));
                Pump(() => Tabs(editor).ActiveTasklabel.Text == "passed");
                WriteTask("relative", "", Delay);
                var folder = Environment.CurrentDirectory;
                Environment.CurrentDirectory = TasksFolder;
                try
                {
                    Assert.False(SingleInstanceApplication.Start(new[] { "TaskEditor.exe", "relative.task" }));
                }
                finally
                {
                    Environment.CurrentDirectory = folder;
                }
                Pump(() => Tabs(editor).ActiveTasklabel.Text == "relative");
                Assert.False(SingleInstanceApplication.Start(new[] { "TaskEditor.exe" }));
                editor.Hide();
                Assert.False(SingleInstanceApplication.Start(new[] { "TaskEditor.exe", "-tray" }));
                Pump(() => editor.Visible && Tabs(editor).Controls.Count == 4);
                Assert.False(SingleInstanceApplication.Start(new[] { "TaskEditor.exe", "-exit" }));
                Pump(() => editor.IsDisposed);
            }
            finally
            {
                if (!editor.IsDisposed) Exit(editor);
            }
        }
            [Fact]
        public void CommandsComeFromPanelsAndTreeWithTheirIdsAndTheEditMenuCopiesAndUndoes()
        {
            var editor = Start();
            try
            {
                var panels = Get<FlowLayoutPanel>(editor, "categoryPanel").Controls.OfType<CatagoryViewControl>();
                var windows = panels.Single(p => p.CategoryName == "Windows").Controls.OfType<TreeView>().Single();
                var tree = Get<TreeView>(editor, "commandTree");
                var variables = tree.Nodes["cat_variables"].Nodes["cmd_Variable"];
                Call(editor, "AddCommandFromNode", windows.Nodes[0]);
                Call(editor, "AddCommandFromNode", tree.Nodes["cat_windows"].Nodes["cmd_Window"].Nodes["act_Close"]);
                Call(editor, "AddCommandFromNode", variables.Nodes["act_Clear"]);
                Call(editor, "AddCommandFromNode", tree.Nodes["cat_control_flow"].Nodes["cmd_Delay"]);
                Assert.Equal(new[] { "Window.Open", "Window.Close", "Variable.Clear", "Delay.Delay" },
                    Viewer(editor).Task.Commands.Select(c => c.Id + "." + c.Action));
                Assert.Equal("Task - 1*", Tabs(editor).ActiveTasklabel.Text);

                Get<ToolStripMenuItem>(editor, "copyMenuItem").PerformClick();
                Get<ToolStripMenuItem>(editor, "pasteMenuItem").PerformClick();
                Assert.Equal(5, Viewer(editor).Task.Commands.Count);
                Get<ToolStripMenuItem>(editor, "undoMenuItem").PerformClick();
                Assert.Equal(4, Viewer(editor).Task.Commands.Count);
                Get<ToolStripMenuItem>(editor, "redoMenuItem").PerformClick();
                Assert.Equal(5, Viewer(editor).Task.Commands.Count);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void ManagersShowTheTaskAndHelpOpensOrLogsItsPage()
        {
            var path = WriteTask("managed", "", Delay, Delay);
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Variables />", "<Variables><item key='x' value='0' /></Variables>"));
            var editor = Start();
            try
            {
                Call(editor, "OpenTaskTab", "managed", false, path);
                var rows = new List<int>();
                using (var answer = Answer(DialogResult.Cancel))
                {
                    answer.Fill = form => rows.Add(Controls(form).OfType<ListView>().Single().Items.Count);
                    Call(editor, "OnVariableMenuClick", null, null);
                    Call(editor, "OnAvatarMenuClick", null, null);
                }
                Assert.Equal(new[] { 1, 2 }, rows);

                var logged = File.Exists(Log.FilePath) ? File.ReadAllText(Log.FilePath).Length : 0;
                Call(editor, "OnHelpClick", null, null);
                Assert.True(File.Exists(Path.Combine(Routines.GetApplicationPath(), "Help", "1017.html")));
                var log = File.Exists(Log.FilePath) ? File.ReadAllText(Log.FilePath) : "";
                Assert.True(log.Length == logged || log.Substring(logged).Contains("help topic 1017"));
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void DebugSessionStepsSkipsDisabledStopsAtBreakpointAndEndsOnEscape()
        {
            var path = WriteTask("debugged", "",
                "Id='Variable' Action='Set' Name='Set Variable' Group='System'><Parameter Name='Name' Value='x' /><Parameter Name='Value' Value='1' /></Command><Command " + Delay,
                Delay + " Disabled='true'",
                "Id='Variable' Action='Set' Name='Set Variable' Group='System'><Parameter Name='Name' Value='x' /><Parameter Name='Value' Value='$x$2' /></Command><Command " + Delay,
                Delay + " BreakPoint='true'");
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Variables />", "<Variables><item key='x' value='0' /></Variables>"));
            var editor = Start();
            try
            {
                Call(editor, "OpenTaskTab", "debugged", false, path);
                Call(editor, "OnDebugViewClick", null, null);
                var watch = Get<ListView>(Viewer(editor).NormalView.VariableManager, "list");
                watch.Items[0].Checked = true;

                Call(editor, "OnDebugPlayClick", null, null);
                Pump(() => Get<bool>(editor, "isDebuggerReady") && Get<int>(editor, "currentCommandIndex") == 0);
                Call(editor, "OnStepClick", null, null);
                Pump(() => Get<int>(editor, "currentCommandIndex") == 1);
                Pump(() => watch.Items[0].SubItems[2].Text == "1");

                Call(editor, "OnContinueClick", null, null);
                Pump(() => Get<int>(editor, "currentCommandIndex") == 5 && watch.Items[0].SubItems[2].Text == "12");
                Assert.True(Get<bool>(editor, "isClientConnected"));

                Call(editor, "OnKeyDown", null, new KeyEventArgs(Keys.Escape));
                Pump(() => !Get<bool>(editor, "isClientConnected") && Get<object>(editor, "communicationServer") == null);
            }
            finally
            {
                Exit(editor);
            }
        }

        [Fact]
        public void SteppingEndsWhenThePlayerIsGoneOrPastTheTask()
        {
            // The player ends on the second command, a Variable command with no name.
            var path = WriteTask("ending", "", Delay, "Id='Variable' Action='Set' Name='Set Variable' Group='System'", Delay);
            var editor = Start();
            try
            {
                Call(editor, "OpenTaskTab", "ending", false, path);
                Call(editor, "OnDebugPlayClick", null, null);
                Pump(() => Get<bool>(editor, "isDebuggerReady") && Get<int>(editor, "currentCommandIndex") == 0);
                Call(editor, "OnStepClick", null, null);
                Pump(() => Get<int>(editor, "currentCommandIndex") == 1);
                StepInBackground(editor, "ExecuteNextStep");
                Call(editor, "OnStepClick", null, null);
                Pump(() => !Get<bool>(editor, "isClientConnected") && Get<object>(editor, "communicationServer") == null);

                // The file on disk has two more commands than the task the editor shows.
                File.WriteAllText(path, File.ReadAllText(path).Replace("<Commands>", "<Commands><Command " + Delay + " /><Command " + Delay + " />"));
                Call(editor, "OnDebugPlayClick", null, null);
                Pump(() => Get<bool>(editor, "isDebuggerReady") && Get<int>(editor, "currentCommandIndex") == 0);
                StepInBackground(editor, "StepUntilBreak");
                Assert.Equal(3, Get<int>(editor, "currentCommandIndex"));
                Call(editor, "OnStopClick", null, null);
                Pump(() => !Get<bool>(editor, "isClientConnected"));
            }
            finally
            {
                Exit(editor);
            }
        }

        /// <summary>Runs the steps off the UI thread, as the Step and Continue clicks do, until they end.</summary>
        private static void StepInBackground(TA.EditorX.App.TaskEditor editor, string steps)
        {
            var thread = new System.Threading.Thread(() => Call(editor, steps)) { IsBackground = true };
            thread.Start();
            Pump(() => !thread.IsAlive);
        }
            [Fact]
        public void RunFromAStepDebugsOnToTheNextBreakpoint()
        {
            var path = WriteTask("fromstep", "", Delay, Delay, Delay, Delay + " BreakPoint='true'", Delay);
            var editor = Start();
            try
            {
                Call(editor, "OpenTaskTab", "fromstep", false, path);
                Viewer(editor).SetTaskviewer(new TaskViewerStatus { SelectedIndexCollection = new List<int> { 1 } });
                Call(editor, "OnRunFromStepClick", null, null);
                Pump(() => Get<bool>(editor, "isClientConnected") && Get<int>(editor, "currentCommandIndex") == 3);
                Call(editor, "OnStopClick", null, null);
                Pump(() => !Get<bool>(editor, "isClientConnected"));
            }
            finally
            {
                Exit(editor);
            }
        }
    }
}
