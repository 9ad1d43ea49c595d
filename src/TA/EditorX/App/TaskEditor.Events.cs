namespace TA.EditorX.App
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Automation.Common;
    using Automation.Core.TaskModel;
    using TA.EditorX.Controller;

    #endregion

    #region Auto Documented Code

    /// <summary>
    /// Summary description for TaskEditor.
    /// </summary>
    public partial class TaskEditor : Form
    {
        /// <summary>
        /// Saves the active task when needed and starts debugging at the given step.
        /// </summary>
        /// <param name="commandIndex">Index of the step to debug from.</param>
        private bool TryStartDebugAt(int commandIndex)
        {
            try
            {
                // When newTaskButton is enabled, the user must save before debugging.
                if (newTaskButton.Enabled)
                {
                    DialogResult = MessageBox.Show("The task must be saved before debugging. Do you want to save it now?", AppConstants.ElveRoTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (DialogResult == DialogResult.Yes)
                    {
                        if (!SaveTaskTab(taskTabs.ActiveTasklabel))
                        {
                            // A failed or refused save returns false, and debugging does not
                            // start.
                            return false;
                        }
                        // The label is refreshed from the saved path. An empty stripped name,
                        // which is what StripTaskExtension returns on error, leaves the label as
                        // it was.
                        string taskName = StripTaskExtension(Path.GetFileName(taskTabs.ActiveTasklabel.Task.FilePath));
                        if (!string.IsNullOrEmpty(taskName))
                        {
                            taskTabs.ActiveTasklabel.Text = taskName;
                            taskTabs.ActiveTasklabel.Tag = taskTabs.ActiveTasklabel.Text;
                            taskTabs.ActiveTasklabel.TabToolTip = taskTabs.ActiveTasklabel.Task.FilePath;
                            taskTabs.ActiveTasklabel.IsTaskUnSaved = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // A negative index only performs the save step and returns true.
                if (commandIndex >= 0)
                {
                    if (!ValidateTaskCommands())
                    {
                        // A failed validation still returns true. Only save failures and
                        // exceptions return false.
                        return true;
                    }
                    // The three fields are set before DebugPlay is called.
                    debugOnStartup = true;
                    currentCommandIndex = commandIndex;
                    _isDebugPlay = true;
                    DebugPlay(true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the watch variables of the active view.
        /// </summary>
        private string[] GetWatchVariables()
        {
            string[] watchVariables = null;
            if (taskViewer.IsExpert)
            {
                watchVariables = taskViewer.WatchVariables;
            }
            else
            {
                // Visualize mode also reads from the normal view, because only IsExpert is tested.
                watchVariables = taskViewer.NormalView.WatchVariables;
            }
            return watchVariables;
        }

        private void TaskEditor_DragEnter(object sender, EventArgs e)
        {
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION)
            {
                // This only sets isSessionEnding. Afterwards OnFormClosing no longer hides the form
                // and lets it close, even if exitRequested is false or an exception is raised.
                // base.WndProc still runs for every message, including this one.
                isSessionEnding = true;
            }
            base.WndProc(ref m);
        }

        #region Event Handlers

        /// <summary>
        /// Occurs when the TaskEditor is closing.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The FormClosing EventArgs.</param>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            bool isUIopen = false;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    // While both flags are set, closing is refused. Any exception from this check
                    // is ignored, and closing goes on to the tab check.
                    if (_showingDebugView && isClientConnected)
                    {
                        MessageBox.Show(ControllerConstants.DontAllowedWhileInBotAgent, AppConstants.ElveRoTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        
                        exitRequested = false;
                        e.Cancel = true;
                        // Returning here still passes through the finally block, so the cursor is
                        // restored.
                        return;
                    }
                }
                catch { }

                // A positive result from CloseAllTabs means the tabs were closed and closing may
                // go on. Zero or less cancels closing and clears exitRequested, so a later
                // ordinary close does not exit.
                if (CloseAllTabs() > 0)
                {
                    isUIopen = true;

                    if (!isSessionEnding)
                        this.Hide();

                    // Only an explicit exit request or the isSessionEnding flag lets the form really
                    // close. An ordinary close after all tabs are closed is cancelled, and the
                    // form stays hidden with the process still running.
                    if ((exitRequested == true) || isSessionEnding)
                    {
                        exitRequested = false;
                        e.Cancel = false;

                        // Only the first process with this name is killed, and only when closing
                        // goes ahead.
                        Process[] store = Process.GetProcessesByName("TaskbarApplication");
                        if (store.Length > 0)
                            store[0].Kill();
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    exitRequested = false;
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.TaskEditor, Log.LogTypes.Error, "Error occured while closing UI", string.Empty, ex);
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // After an error, only the isSessionEnding path forces the form to close. Otherwise
                // e.Cancel keeps whatever was set before the exception.
                if (isSessionEnding)
                {
                    Process[] store = Process.GetProcessesByName("TaskbarApplication");
                    if (store.Length > 0)
                        store[0].Kill();
                    e.Cancel = false;
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;

                // The viewer is reset only when the tabs were actually closed. DoEvents before and
                // after lets queued window messages run around the reset.
                if (isUIopen)
                {
                    Application.DoEvents();
                    this.taskViewer.ResetTaskViewer();
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Occurs when key is down
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The KeyEventArgs.</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            HandleEscapeKey(e);
        }

        /// <summary>
        /// Method to check the key event
        /// </summary>
        /// <param name="e">The KeyEventArgs.</param>
        private void HandleEscapeKey(KeyEventArgs e)
        {
            // Escape is acted on only while both flags are set.
            if (_showingDebugView && isClientConnected)
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        CheckDebugProcess();
                        break;
                }
            }
        }

        /// <summary>
        /// Occurs when 'Run from Here' button of task editor is clicked.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnRunFromStepClick(object sender, EventArgs e)
        {
            try
            {
                this.taskViewer.RunFromThisStep();
            }
            catch(Exception ex)
            {
                Log.Write(Log.Modules.TaskEditor, Log.LogTypes.Error, "Error occured while Running task", string.Empty, ex);
            }
        }

        /// <summary>
        /// Occurs when the Debug menu opens.
        /// </summary>        
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void UpdateDebugMenu(object sender, EventArgs e)
        {
            if (GetTaskViewer() == null)
            {
                //Options should be disabled when no task is present
                this.runTaskMenuItem.Enabled = false;
                return;
            }
            TaskViewer oTaskViewer = GetTaskViewer();
            if (oTaskViewer != null)
            {
                // Commands are offered only when the task has at least one command, and Run Task
                // follows the Run button: usable only on a saved, unchanged task.
                if (oTaskViewer.Task.Commands.Count > 0)
                    this.runTaskMenuItem.Enabled = runButton.Enabled && runButton.ButtonEnabled;
                else
                    this.runTaskMenuItem.Enabled = false;
            }
            else
            {
                this.runTaskMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Occurs when the Tools menu opens.
        /// </summary>        
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void UpdateToolsMenu(object sender, EventArgs e)
        {
            if (GetTaskViewer() == null)
            {
                //Options should be disabled when no task is present
                this.variableManagerMenuItem.Enabled = false;
                return;
            }
            
                // Unlike the commands menu, this item is enabled whenever a viewer exists, even
                // for a task with no commands.
                this.variableManagerMenuItem.Enabled = true;
          
        }

        /// <summary>
        /// Occurs when help button is clicked.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnHelpClick(object sender, EventArgs e)
        {
            Routines.ShowHelp(1017, false);
        }

        private int GetNextTabIndex()
        {
            int res;
            int number;
            string strres;
            try
            {
                res = 1;
                foreach (TaskTab page in taskTabs.Controls)
                {
                    if (page.Text.ToLower().StartsWith("Task".ToLower()))
                    {
                        strres = "";
                        if (page.Text.EndsWith("*"))
                        {
                            strres = page.Text.Replace("*", "");
                        }
                        else
                        {
                            strres = page.Text;
                        }
                        // The number is read from character 7 onward after any "*" is removed. For
                        // example, a tail of "3" gives 4. The result is one more than the largest
                        // number found, or 1 when no label starts with "task" (case-insensitive);
                        // a label with no number there is skipped.
                        if (strres.Length > 7 && int.TryParse(strres.Substring(7), out number) && res < number + 1)
                        {
                            res = number + 1;
                        }
                    }
                }
                return res;
            }
            catch (Exception)
            {
                // An error in the scan returns 1.
                return 1;
            }
        }

        /// <summary>
        /// Occurs when the control is loaded.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnFormLoad(object sender, EventArgs e)
        {
            SingleInstanceApplication.NewInstanceMessage += new NewInstanceMessageEventHandler(OnNewInstanceMessage);

            newTaskButton.ButtonBackGroundImage = Global.GetImage("newTask.png");
            newTaskButton.ButtonDisableImage = Global.GetImage("newTaskD.png");
            openTaskButton.ButtonDisableImage = Global.GetImage("openD.png");
            openTaskButton.ButtonBackGroundImage = Global.GetImage("openTask.png");
            saveButton.ButtonDisableImage = Global.GetImage("saveD.png");
            saveButton.ButtonBackGroundImage = Global.GetImage("savetask.png");

            // The watch menu item exists only while the debug view is on. Its text follows the
            // current varWatchOn value.
            if (_showingDebugView)
            {
                watchMenuItem.Visible = true;


                if (varWatchOn)
                    watchMenuItem.Text = AppConstants.ShowNotificationVar;
                else
                    watchMenuItem.Text = AppConstants.HideNotificationVar;
            }
            else
            {
                watchMenuItem.Visible = false;
            }
            menuButton.ButtonBackGroundImage = Global.GetImage("TaskToolsActiveb.png");
            menuButton.BringToFront();

            // The loading form is shown only in Normal startup mode. DoEvents lets it paint before
            // loading starts.
            if (Shared.Routines.StartUpMode.Equals(Shared.Routines.StartUpModes.Normal))
            {         
                loadingForm.Show();
                Application.DoEvents();
            }

            // RunWorkerAsync throws while the worker is busy, so it is started only when idle.
            if (!loadWorker.IsBusy)
                loadWorker.RunWorkerAsync(bgWorkerArg.loadtask);

        }

        #region SingleInstance impl.
        private void ActivateWindow()
        {
            try
            {
                this.Show();
                if (WindowState == System.Windows.Forms.FormWindowState.Minimized)
                {
                    // A minimized window is only restored. The focus calls below run only for a
                    // window that is not minimized.
                    NativeMethods.ShowWindowAsync(this.Handle, 9);
                }
                else
                {
                    NativeMethods.SetForegroundWindow((int)this.Handle);
                    Application.DoEvents();
                    MouseKeyboardLibrary.KeyboardSimulator.KeyDown(Keys.None);
                    MouseKeyboardLibrary.KeyboardSimulator.KeyUp(Keys.None);
                    NativeMethods.SwitchToThisWindow(this.Handle, true);
                    NativeMethods.BringWindowToTop(this.Handle);
                }
            }
            catch { }
            // EditorHandle is set even if activation threw.
            Routines.EditorHandle = this.Handle;
        }

        private void OnNewInstanceMessage(object sender, string[] e)
        {
            CommandLineOpener opener = new CommandLineOpener();
            opener.message = e;
            opener.Owner = this;
            try
            {
                // A message with fewer than two entries is ignored. Only entry [1] selects the
                // action.
                if (opener.message == null || opener.message.Length < 2) return;
                if (opener.message[1] == "-tray")
                {
                    // Form.Opacity is clamped to 1.0, so the form becomes fully opaque.
                    Opacity = 100;
                    ShowInTaskbar = true;
                    Visible = true;

                    OpenSecondaryPage(null, null);

                    ActivateWindow();
                }
                else if (opener.message[1] == "-exit")
                {
                    // exitRequested must be set before Close() so that OnFormClosing lets the form
                    // close instead of hiding it.
                    exitRequested = true;
                    this.Close();
                }
                else
                {
                    // Any other argument opens files through Invoke, which runs
                    // OpenCommandLineFiles on the form's thread and waits for it.
                    this.Invoke(new System.Windows.Forms.MethodInvoker(opener.OpenCommandLineFiles));
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.TaskEditor, Log.LogTypes.Error, "Variable details is not getting updated.", "", ex);
            }
        }
        #endregion

        /// <summary>
        /// Occurs when the context help is requested.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnContextHelpClick(object sender, EventArgs e)
        {
            Routines.ShowHelp(1017, false);
        }

        /// <summary>
        /// Event handler for websitelink SAA website  
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OpenProductSite(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(AppConstants.WebsiteUrl);
        }

        /// <summary>
        /// Event handler for weblink compliance and disclosure  
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OpenDocumentation(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(AppConstants.ComplianceDisclosure);
        }

        /// <summary>
        /// This method is used to worker thread to invoke the methods and if any exception occurs it catches
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Every exception from argument handling is swallowed here, so a malformed
                // argument does nothing.
                ProcessWorkerArgument(e);
            }
            catch { }
        }

        /// <summary>
        /// This method is used to worker thread to invoke the methods different cases based on argument
        /// </summary>
        /// <param name="e">The DoWork EventArgs.</param>
        private void ProcessWorkerArgument(DoWorkEventArgs e)
        {
            Object[] oArgs = null;

            bgWorkerArg value;

            // The worker argument is either a bare bgWorkerArg, or an object[] with the enum in
            // [0] and the payload in [1]. Only loadtask works with the bare form. The other cases
            // read oArgs, which stays null in that form.
            if (e.Argument.GetType() == typeof(bgWorkerArg))
            {
                value = (bgWorkerArg)e.Argument;
            }
            else
            {
                oArgs = (Object[])e.Argument;
                value = (bgWorkerArg)Enum.Parse(typeof(bgWorkerArg), oArgs[0].ToString());
            }

            switch (value)
            {
                //Invoke Loadtask()
                case bgWorkerArg.loadtask:
                    // BeginInvoke queues LoadTask on the UI thread and does not wait, so the
                    // worker finishes right after posting it.
                    this.BeginInvoke((MethodInvoker)LoadTask);
                    break;

                //Invoke GetTaskViewerStatus() in the task viewer
                case bgWorkerArg.gettaskviewerstatus:
                    TaskTab oTabPage = (TaskTab)oArgs[1];

                    // Invoke blocks the worker until the UI thread returns the status. The status
                    // is then stored on the tab from the worker thread.
                    oTabPage.TaskViewerStatus = (TaskViewerStatus)this.taskViewer.Invoke(new GetTaskViewerStatusHandler(this.taskViewer.GetTaskViewerStatus), null);
                    break;

                //Invoke SetTaskviewer() in TaskViewer
                case bgWorkerArg.settaskviewer:
                    TaskViewerStatus oTaskViewerStaus = (TaskViewerStatus)oArgs[1];
                    // BeginInvoke does not wait, so the viewer may be updated after the worker has
                    // completed.
                    this.taskViewer.BeginInvoke(new SetTaskViewerHandler(this.taskViewer.SetTaskviewer), new object[] { oTaskViewerStaus });
                    break;
            }
        }

        /// <summary>
        /// This method is used to close the loading screen
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                loadingForm.BeginInvoke((MethodInvoker)loadingForm.Hide);
            }
            catch { }
        }

        /// <summary>
        /// This delegate method gets called whenever there is a switch of tab in TaskEditor
        /// </summary>
        /// <param name="taskTab">TaskTab label that got activated. The label coontains the Task and its respective TaskViewer</param>
        private void OnTaskActivated(TaskTab taskTab)
        {
            try
            {
                // Snap points are cleared on every activation unless the debug view is on.
                if (!_showingDebugView)
                {
                    ClearSnapPoints(taskTab.Task);
                }
                //It is important to set display task before activating, otherwise index will be out of sync.
                taskTabs.ActiveTasklabel = taskTab;
                UpdateWindowTitle();

                if (taskTab.TaskViewerStatus == null)
                {
                    taskTab.TaskViewerStatus = new TaskViewerStatus();
                    this.taskViewer.IsExpert = false;
                    this.taskViewer.IsVisualize = false;
                }

                if (taskTab.TaskViewerStatus.ViewMode == ViewModes.Expert)
                {
                    this.taskViewer.IsExpert = true;
                    this.taskViewer.IsVisualize = false;
                }
                else if (taskTab.TaskViewerStatus.ViewMode == ViewModes.Normal)
                {
                    this.taskViewer.IsExpert = false;
                    this.taskViewer.IsVisualize = false;
                }
                else if (taskTab.TaskViewerStatus.ViewMode == ViewModes.Visualize)
                {
                    this.taskViewer.IsExpert = false;
                    this.taskViewer.IsVisualize = true;
                }

                //The Task is a reference type. assign task to TaskViewerStatus and the task viewer.
                taskTab.TaskViewerStatus.Task = taskTab.Task;
                this.taskViewer.Task = taskTab.Task;

                if (taskTab.Index == taskTabs.ActiveTasklabel.Index && this.taskViewer.IsExpert)
                {
                    this.taskViewer.ResetExpertView();
                }

                // to avoid thread cross violation
                if (!loadWorker.IsBusy)
                {
                    // While the load worker runs, the viewer status is not applied here.
                    this.taskViewer.SetTaskviewer(taskTab.TaskViewerStatus);
                }

                // A task with no file path enables the save controls and disables the run
                // controls. A task with a file uses its unsaved state: unsaved enables save and
                // disables run, saved does the opposite.
                if (string.IsNullOrEmpty(taskTab.Task.FilePath))
                {
                    SetSaveControlsEnabled(true);
                    SetRunControlsEnabled(false);
                }
                else
                {
                    SetSaveControlsEnabled(taskTab.IsTaskUnSaved);
                    SetRunControlsEnabled(!taskTab.IsTaskUnSaved);
                }
                //enableing the commands as task can be switched from different places.
                copyMenuItem.Enabled = true;
                duplicateMenuItem.Enabled = true;
                deleteMenuItem.Enabled = true;
                pasteMenuItem.Enabled = true;

                // Focus goes to the normal view only when neither expert nor visualize mode is on.
                if (!taskViewer.IsExpert && !taskViewer.IsVisualize)
                {
                    this.taskViewer.NormalView.Focus();
                }
               
            }
            catch
            {
            }
        }

        /// <summary>
        /// This delegate method gets called whenever a tab in TaskEditor is closing
        /// </summary>
        /// <param name="taskTab">TaskTab label that is closing. The label contains the Task and its respective TaskViewer</param>
        private Boolean OnTaskClosing(TaskTab taskTab)
        {
            try
            {
                // A tab other than the active one cannot be closed while the expert view holds
                // invalid syntax. The active tab can still be closed.
                if (taskViewer.IsExpert && !taskViewer.ExpertView.ValidSyntax && taskTab.Index != taskTabs.ActiveTasklabel.Index)
                {            
                    MessageBox.Show(ControllerConstants.SwitchingErrorMessage, Routines.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                // The save prompt appears for an unsaved task that has a file path, or for any tab
                // whose label ends with the unsaved indicator.
                if ((taskTab.IsTaskUnSaved == true && !string.IsNullOrEmpty(taskTab.Task.FilePath)) || (!string.IsNullOrEmpty(taskTab.Text) && taskTab.Text.EndsWith(AppConstants.Commons.UnSavedIndicator)))
                {
                    string strTempTaskLabel = taskTab.Text;
                    if (strTempTaskLabel.EndsWith(AppConstants.Commons.UnSavedIndicator))
                    {
                        strTempTaskLabel = strTempTaskLabel.Substring(0, strTempTaskLabel.Length - 1);
                    }

                    DialogResult dialogResult = DialogResult.No;
                        
                    // A task with no commands gets a prompt without its name.
                    if (taskTab.Task.Commands.Count == 0)
                    {
                        dialogResult = MessageBox.Show("Do you want to save changes?", AppConstants.ElveRoTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    }
                    else
                    {
                        dialogResult = MessageBox.Show("Do you want to save changes to " + strTempTaskLabel + "?", AppConstants.ElveRoTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    }

                    // On Cancel the tab stays open and is scrolled back into view. On No it closes
                    // without saving.
                    if (dialogResult == DialogResult.Cancel)
                    {
                        taskTabs.ResetVisibleCount();
                        taskTabs.EnsureVisible(taskTab);

                        return false;
                    }
                    else if (dialogResult == DialogResult.Yes)
                    {
                        // If the save fails, the tab stays open.
                        if (!SaveTaskTab(taskTab))
                        {
                            return false;
                        }
                    }
                }

                if (taskViewer.IsAvatarLoading())
                {
                    taskViewer.StopAvatarLoading();
                }

                // MaintainDisplayTask is called while the tab is still in the collection, before
                // RemoveTab takes it out.
                taskTabs.MaintainDisplayTask(taskTab);
                RemoveTab(taskTab);
                GC.Collect();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Method to remove tab and task viewer refrences enabling CG to reuse the tab
        /// </summary>
        /// <param name="taskTab">TaskTab label to remove. The label coontains the Task and its respective TaskViewer</param>
        private void RemoveTab(TaskTab taskTab)
        {
            try
            {
                taskTab.UpdateTaskLabelIndexes();
                // The viewer gives up the task before the tab control is removed.
                taskViewer.EmptyVisualizeView();
                taskViewer.Task = null;

                this.taskTabs.Controls.Remove(taskTab);
                taskTab.TaskViewerStatus.SelectedIndexCollection = null;
                taskTab.TaskViewerStatus = null;

                // The tab that is now active is shown before the removed tab's handlers are
                // detached. A new delegate with the same target and method removes the earlier
                // subscription.
                OnTaskActivated(taskTabs.ActiveTasklabel);
                taskTab.OnTaskActivate -= new TaskTab.TaskActivateDelegate(OnTaskActivated);
                taskTab.OnClosing -= new TaskTab.ClosingDelegate(OnTaskClosing);
                taskTab.Task = null;
                taskTab = null;
                GC.Collect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Method to invoke this.taskViewer.GetTaskViewerStatus();
        /// </summary>
        /// <param name="taskTab">TaskTab label that gets deactivated. The label coontains the Task and its respective TaskViewer</param>
        private Boolean OnTaskDeactivate(TaskTab taskTab)
        {
            // Returning false blocks the tab switch while the expert view holds invalid syntax.
            if (taskViewer.IsExpert && !taskViewer.ExpertView.ValidSyntax)
            {
                MessageBox.Show(ControllerConstants.SwitchingErrorMessage, Routines.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (!loadWorker.IsBusy)
            {
                if (taskViewer.IsAvatarLoading())
                {
                    taskViewer.StopAvatarLoading();
                }
                taskTab.TaskViewerStatus = this.taskViewer.GetTaskViewerStatus();
            }
            else
            {
                // While loading, the status of the tab being left is not captured. CancelAsync
                // only requests cancellation and does not stop the worker.
                loadWorker.CancelAsync();
            }
            return true;
        }

        /// <summary>
        /// Method to open the Avatar Manager
        /// </summary>
        private void OnAvatarManagerClick()
        {
            DisplayAvatarManager();
        }

        /// <summary>
        /// Method to display the Variable Manager
        /// </summary>
        private void ShowVariableManager()
        {
            taskViewer.DisplayVariableManager();
        }

        /// <summary>
        /// Method to display the Avatar Manager
        /// </summary>
        private void DisplayAvatarManager()
        {
            taskViewer.DisplayAvatarManager();
        }

        #endregion

        /// <summary>
        /// Method to display the Avatar Manager
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnAvatarMenuClick(object sender, EventArgs e)
        {
            OnAvatarManagerClick();
        }

        /// <summary>
        /// Method to display the Avatar Manager
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">Link Label LinkClicked EventArgs</param>
        private void OnAvatarLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OnAvatarManagerClick();
        }

        /// <summary>
        /// Method to display the Variable Manager
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnVariableMenuClick(object sender, EventArgs e)
        {
            ShowVariableManager();
        }

        /// <summary>
        /// Method to display the Variable Manager
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The LinkLabelLinkClickedEventArgs.</param>
        private void OnVariableLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowVariableManager();
        }

        /// <summary>
        /// This method will remove file extensions
        /// </summary>
        /// <param name="sTaskFileName">Task file name</param>
        private string StripTaskExtension(string sTaskFileName)
        {
            try
            {
                string sTName = null;
                if (sTaskFileName.EndsWith(
                    Automation.Common.EnvironmentVariables.EXT_TASKFILE))
                {
                    // Exactly five characters are removed when the name ends with EXT_TASKFILE, so
                    // a 12-character name becomes 7 characters.
                    sTName = sTaskFileName.Remove(sTaskFileName.Length - 5, 5);
                 }
                else
                    sTName = sTaskFileName;
                return sTName;
            }
            catch
            {
                // A null name throws in EndsWith and gives string.Empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows the menu of opened tasks next to the menu button.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnMenuButtonClick(object sender, EventArgs e)
        {
            // The offsets are in this form's client coordinates.
            tabContextMenu.Show(this, new Point(taskTabs.Left + taskTabs.Width + 90, menuButton.Top + 100));
        }

        /// <summary>
        /// Method to get all the opened tasks in Task Editor
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The CancelEventArgs.</param>
        private void OnTabMenuOpening(object sender, CancelEventArgs e)
        {
            try
            {
                // The menu is rebuilt on each opening, so every item and its Click handler are new
                // each time.
                tabContextMenu.Items.Clear();

                foreach (TaskTab page in taskTabs.Controls)
                {
                    ToolStripItem tsmiTabName = new ToolStripMenuItem();
                    tsmiTabName.Text = page.Text;
                    if (!string.IsNullOrEmpty(page.Task.FilePath))
                        tsmiTabName.ToolTipText = page.Task.FilePath;
                    else
                        tsmiTabName.ToolTipText = page.Text;
                    // display the activated task in bold.
                    if (taskTabs.ActiveTasklabel.Text.ToLower() == page.Text.ToLower())
                    {
                        
                        // Labels can repeat, so bold is used only when both the label and the file
                        // path match the active tab, ignoring case.
                        if (taskTabs.ActiveTasklabel.Task.FilePath.ToLower() == page.Task.FilePath.ToLower())                       
                            tsmiTabName.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
                        else
                            tsmiTabName.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
                    }
                    else
                        tsmiTabName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);

                    tsmiTabName.Click += new System.EventHandler(this.OnTabItemClick);

                    tabContextMenu.Items.Add(tsmiTabName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds menu items for the given tab indexes in sorted order.
        /// </summary>
        /// <param name="lStTaskName">Tab indexes</param>
        private void AddSortedTabItems(List<string> lStTaskName)
        {
            // Each entry must parse as an integer and be a valid index into taskTabs.Controls.
            // Items are added in ascending index order.
            List<int> liSortedOrder = lStTaskName.ConvertAll(strNumber => Convert.ToInt32(strNumber));
            liSortedOrder.Sort();

            for (var Count = 0; Count < liSortedOrder.Count; Count++)
            {
                TaskTab page = (TaskTab)taskTabs.Controls[liSortedOrder[Count]];

                ToolStripItem tsmiTabName = new ToolStripMenuItem();
                tsmiTabName.Text = page.Text;
                if (!string.IsNullOrEmpty(page.Task.FilePath))
                    tsmiTabName.ToolTipText = page.Task.FilePath;
                else
                    tsmiTabName.ToolTipText = page.Text;
                // display the activated task in bold.
                if (taskTabs.ActiveTasklabel.Text.ToLower() == page.Text.ToLower())
                    tsmiTabName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
                else
                    tsmiTabName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);

                tsmiTabName.Click += new System.EventHandler(this.OnTabItemClick);

                tabContextMenu.Items.Add(tsmiTabName);
            }
        }

         /// <summary>
        /// .Net event handler method that gets invoked whenever a TaskName is clicke
        /// </summary>
        /// <param name="sender">Task name</param>
        /// <param name="e">clicked event</param>
        private void OnTabItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem tData = (ToolStripMenuItem)sender;

            foreach (TaskTab page in taskTabs.Controls)
            {
                if (page.Text.ToLower() == tData.Text.ToLower())
                {
                    // When several tabs share a label, the item's tooltip is compared with the
                    // file path to pick one. The first match wins.
                    if (HasDuplicateTabName(page.Text))
                    {
                        if (tData.ToolTipText.ToLower() == page.Task.FilePath.ToLower())
                        {
                            page.TabActivate();
                            taskTabs.EnsureVisible(page);
                            break;
                        }
                    }
                    else
                    {
                        page.TabActivate();
                        taskTabs.EnsureVisible(page);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// only for the select multiple task. Check whether there is another task of the same name.
        /// </summary>
        /// <param name="strTaskName">Task Name</param>
        private bool HasDuplicateTabName(string strTaskName)
        {
            int iCount = 0;
            foreach (TaskTab page in taskTabs.Controls)
            {
                if (page.Text.ToLower() == strTaskName.ToLower())
                {
                    iCount += 1;
                }
            }
            // True only when two or more tabs share the label, ignoring case.
            if (iCount > 1)
                return true;

            return false;
        }

        /// <summary>
        /// Method that gets invoked when user clicks on Reset tab positions. Reset all the tab positions.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnActiveTabRefresh(object sender, EventArgs e)
        {
            // The visible count is reset first, so EnsureVisible works from the reset layout.
            taskTabs.ResetVisibleCount();
            taskTabs.EnsureVisible(taskTabs.ActiveTasklabel);
        }

        /// <summary>
        /// Method to Disable or Enable the variable watch based on the user selection
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnWatchToggleClick(object sender, EventArgs e)
        {
           
            // Each click flips varWatchOn and changes watching on the current viewer to match.
            if (varWatchOn)
            {
                varWatchOn = false;
                watchMenuItem.Text = AppConstants.EnableInspectAll;
                GetTaskViewer().EnableDisableVarWatch(false);
            }
            else
            {
                varWatchOn = true;
                watchMenuItem.Text = AppConstants.DisableInspectAll;
                GetTaskViewer().EnableDisableVarWatch(true);
            }
          
        }

        /// <summary>
        /// This method is for removing the Snap Points
        /// </summary>
        /// <param name="task">The Task.</param>
        private void ClearSnapPoints(ITask task)
        {
            try
            {
                // A null task or command list leaves everything unchanged.
                if ((task != null) && (task.Commands != null))
                {
                    for (int iLoop = 0; iLoop < task.Commands.Count; iLoop++)
                    {
                        task.Commands[iLoop].HasSnapPoint = false;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Occurs when the help link is clicked.
        /// </summary>
        /// <param name="sender">The Object raising the event.</param>
        /// <param name="e">The LinkLabelLinkClickedEventArgs.</param>
        private void OnHelpLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Routines.ShowHelp(1017, false);
        }
    }

    #endregion

}
