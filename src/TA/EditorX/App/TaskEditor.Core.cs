using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Automation.Common;
using Automation.Common.Communication;
using Automation.Common.Configuration;
using Automation.Common.Objects;
using Automation.Core.TaskModel.CommandModel;
using TA.EditorX.Controller;

namespace TA.EditorX.App
{
    /// <summary>
    /// The editor's construction, loading and state fields, the run and debug entry points and the
    /// handlers the player's messages lead to.
    /// </summary>
    public partial class TaskEditor
    {
        /// <summary>A window message that lets the editor close instead of hiding (the session ends).</summary>
        private const int WM_QUERYENDSESSION = 0x0011;

        private delegate void DragItemHandler(TreeNode node, DragDropEffects effects);
        private delegate void NotifyHandler();
        private delegate void ActionHandler();
        private delegate string[] ArgumentsProvider();
        private delegate void UpdateWatchValuesDelegate(SerializableDictionary<string, string> values);
        private delegate TaskViewerStatus GetTaskViewerStatusHandler();
        private delegate void SetTaskViewerHandler(TaskViewerStatus status);

        private enum bgWorkerArg
        {
            loadtask,
            gettaskviewerstatus,
            settaskviewer
        }

        private string configFilePath;
        private Point dragLocation;
        private bool snapImagesOn;
        private bool isLicensed;
        private bool exitRequested;
        private bool isSessionEnding;
        private bool hasCertificate;
        private Routines.CertificateTypes certificateType;
        private bool _isDebugPlay;
        private bool _hasBreakPointAddedTemporarily;
        private bool _isVariableUpdated;
        private bool isDebugSessionActive;
        private bool isDebuggerReady;
        private bool debugOnStartup;
        private volatile bool isAcknowledged;
        private int currentCommandIndex;
        private string runningTaskPath;
        private Thread refreshThread;
        private Server communicationServer;

        public TaskEditor()
        {
            taskController = new TaskController();
            InitializeComponent();
            foreach (Control control in new Control[] { debugLink, debugButton, stepLink, stepButton,
                continueLink, continueButton, stopLink, stopButton, debugHintLabel })
                control.Visible = false;
            foreach (var item in new[] { continueMenuItem, stepMenuItem, stepIntoMenuItem, runFromStepMenuItem, stopDebugMenuItem })
                item.Enabled = false;
            if (Shared.Routines.StartUpMode == Routines.StartUpModes.Tray)
            {
                Opacity = 0;
                ShowInTaskbar = false;
            }
        }

        /// <summary>The viewer while it shows a task, else null.</summary>
        private TaskViewer GetTaskViewer()
        {
            return taskViewer.Task == null ? null : taskViewer;
        }

        /// <summary>
        /// Loads the command browser, the task list and the licence and certificate state, then opens a
        /// first empty task and any task files named on the command line.
        /// </summary>
        private void LoadTask()
        {
            try
            {
                configFilePath = ProductConfiguration.GetValue(ProductComponents.Editor, "Recent", "Folder", string.Empty);
                certificateType = (Routines.CertificateTypes)Enum.Parse(typeof(Routines.CertificateTypes),
                    ProductConfiguration.GetValue(ProductComponents.Configurator, "Preferences", "Certificate Type", "LocalBot"));
                isLicensed = LicenseManager.IsValid(typeof(TaskEditor));
                LoadCategories();
                taskController.LoadCatagoryView(commandTree);
                SortTreeNodes(commandTree);
                ResetNavigationTree();
                ApplyCertificateState();
                SetDebugMenuEnabled(IsFeatureEnabled());
                UpdateViewVisibility(null, null);
                ResizeLayout();
                OpenPrimaryPage(null, null);
                SetHighlightMenuVisible(hasCertificate);
                new CommandLineOpener { message = Environment.GetCommandLineArgs(), Owner = this }.OpenCommandLineFiles();
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to load the editor", string.Empty, ex);
            }
        }

        /// <summary>Save controls: usable while the active task has unsaved changes.</summary>
        private void SetSaveControlsEnabled(bool enabled)
        {
            saveButton.Enabled = saveButton.ButtonEnabled = enabled;
            newTaskButton.Enabled = newTaskButton.ButtonEnabled = enabled;
            saveMenuItem.Enabled = enabled;
        }

        /// <summary>Run and debug controls: usable once the active task is saved.</summary>
        private void SetRunControlsEnabled(bool enabled)
        {
            runButton.Enabled = runButton.ButtonEnabled = enabled;
            debugButton.Enabled = debugButton.ButtonEnabled = enabled;
            debugLink.Enabled = enabled;
            startDebuggingMenuItem.Enabled = enabled;
            runTaskMenuItem.Enabled = enabled;
        }

        private void AddToRecentFiles(string fileName)
        {
            var files = ProductConfiguration.GetValue(ProductComponents.Editor, "Recent", "Files", string.Empty)
                .Split('|').Where(file => file.Length > 0 && file != fileName).Take(9);
            ProductConfiguration.SetValue(ProductComponents.Editor, "Recent", "Files",
                string.Join("|", new[] { fileName }.Concat(files)));
        }

        private void SaveConfigFilePath()
        {
            ProductConfiguration.SetValue(ProductComponents.Editor, "Recent", "Folder", configFilePath);
        }

        /// <summary>Snap images on marks the selected commands as snap points; off clears them all.</summary>
        private void OnSnapToggleClick(object sender, EventArgs e)
        {
            var viewer = GetTaskViewer();
            if (viewer == null) return;
            snapImagesOn = !snapImagesOn;
            if (!snapImagesOn)
                ClearSnapPoints(viewer.Task);
            else
                foreach (var index in viewer.GetTaskViewerStatus().SelectedIndexCollection)
                    viewer.Task.Commands[index].HasSnapPoint = true;
            viewer.RefreshList();
        }

        private void OnRunClick(object sender, EventArgs e)
        {
            _isDebugPlay = false;
            DebugPlay(false);
        }

        private void OnDebugPlayClick(object sender, EventArgs e)
        {
            _isDebugPlay = true;
            DebugPlay(false);
        }

        /// <summary>Plays one command in the connected player.</summary>
        private void OnStepClick(object sender, EventArgs e)
        {
            if (isClientConnected && isDebuggerReady)
                StartInBackground(() => ExecuteNextStep());
        }

        /// <summary>Plays the current command, then on to the next breakpoint or the end.</summary>
        private void OnContinueClick(object sender, EventArgs e)
        {
            if (!isClientConnected || !isDebuggerReady) return;
            StartInBackground(() =>
            {
                ExecuteNextStep();
                StepUntilBreak();
            });
        }

        private void OnStopClick(object sender, EventArgs e)
        {
            CheckDebugProcess();
        }

        /// <summary>Every command of the task must be known to the catalogue before it is debugged.</summary>
        private bool ValidateTaskCommands()
        {
            foreach (ICommand command in GetTaskViewer().Task.Commands)
            {
                if (TaskController.CreateCommand(command.Id, command.Action, AppConstants.nettCmdID_Empty) == null)
                {
                    MessageBox.Show("The command " + command.Name + " is not known, so the task cannot be debugged.",
                        AppConstants.ElveRoTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>The player has connected: stepping is possible and the task is read-only.</summary>
        private void ContinuePlay()
        {
            stepLink.Enabled = true;
            stepButton.Enabled = true;
            taskTabs.IsDebugStarted = true;
            taskViewer.NormalView.IsDebugStarted = true;
            taskViewer.EnableDisableNormalView(true);
        }

        /// <summary>A hook fired in the player: go on as the session was started.</summary>
        private void RunOrContinue()
        {
            if (debugOnStartup)
                StartInBackground(StepUntilBreak);
            else
                ExecuteNextStep();
        }

        /// <summary>
        /// The player reported its line: show it; a session started from a step runs on to the next
        /// breakpoint once the player is ready.
        /// </summary>
        private void InitializeSession()
        {
            RefreshDebugLine();
            if (debugOnStartup && isDebuggerReady && isClientConnected)
            {
                debugOnStartup = false;
                StartInBackground(StepUntilBreak);
            }
        }

        /// <summary>
        /// Steps off the UI thread: the player's watch values reach the viewer through Invoke, which
        /// waits for the UI thread while a step waits for the player.
        /// </summary>
        private static void StartInBackground(ThreadStart steps)
        {
            new Thread(steps) { IsBackground = true }.Start();
        }

        /// <summary>The session has ended: the debug line goes and the task can be edited again.</summary>
        private void RefreshDebugState()
        {
            stepLink.Enabled = false;
            stepButton.Enabled = false;
            taskTabs.IsDebugStarted = false;
            taskViewer.NormalView.IsDebugStarted = false;
            taskViewer.EnableDisableNormalView(false);
        }

        /// <summary>Leaves the debug view DebugPlay switched on for the session and redraws the commands.</summary>
        private void ResetTaskList()
        {
            if (_hasBreakPointAddedTemporarily)
            {
                _hasBreakPointAddedTemporarily = false;
                ToggleDebugMode();
            }
            if (GetTaskViewer() != null)
                taskViewer.RefreshList();
        }

        /// <summary>Opens the task files named on a command line (after the program's own path).</summary>
        private class CommandLineOpener
        {
            public string[] message;
            public TaskEditor Owner;

            public void OpenCommandLineFiles()
            {
                foreach (var file in message.Skip(1).Where(File.Exists).Select(Path.GetFullPath))
                {
                    if (Owner.OpenTaskTab(Path.GetFileNameWithoutExtension(file), false, file))
                        Owner.AddToRecentFiles(file);
                }
            }
        }
    }
}
