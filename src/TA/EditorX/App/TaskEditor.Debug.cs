/*
 * Runs the editor form's breakpoint, save, certificate, tab-closing and undo/redo handlers, and a
 * step debugger that drives a separate ConsolePlayer process through a Server. DebugPlay creates
 * the Server, subscribes HandleClientConnected and HandleDebugMessage, and launches the player
 * with CommonMethods.Start. Player messages set shared fields (isDebuggerReady, isAcknowledged,
 * currentCommandIndex) that ExecuteNextStep and StepUntilBreak read, while UI work is marshalled
 * back with Invoke or BeginInvoke. ExecuteNextStep sends Continue and waits for the player's KILL
 * answer. StopDebugSession aborts the refresh thread, clears every session flag, stops and
 * unsubscribes the Server, and resets the task list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Web;
using System.Windows.Forms;

using Microsoft.Win32;

using TA.EditorX.Controller;

using TA.CustomControls;

using Automation.Common.Objects;

using Automation.Common.Player;
using Automation.Common.Communication;
using System.Security.Principal;
using System.Diagnostics;

using Automation.Common;

using Automation.Core.TaskModel.CommandModel;

using Automation.Common.Misc;
using Automation.Common.Player.Shared;



using Message = Automation.Common.Communication.Message;

namespace TA.EditorX.App
{ 
	public partial class TaskEditor : Form
	{
		#region Methods

		/// <summary>
		/// Clears HasBreakPoint on every command of the active viewer and redraws the list. It then
		/// either raises a task update when disconnected or flags NormalView.BreakAddedButNotSaved
		/// when a client is connected.
		/// </summary>
		private void ClearBreakPoints()
		{
			try
			{
				if (GetTaskViewer() == null)
				{
					return;
				}



				// Tracks whether anything changed, so that a disconnected editor with no
				// breakpoints raises no task update.
				bool breakPointCleared = false;

				TaskViewer viewer = GetTaskViewer();

				for (int cnt = 0; cnt < viewer.Task.Commands.Count; cnt++)
                {
					if( viewer.Task.Commands[cnt].HasBreakPoint)
                    {
						breakPointCleared = true;
						viewer.Task.Commands[cnt].HasBreakPoint = false;
					}	
				
                }

				viewer.RefreshList();

				// While connected, the unsaved-breakpoint flag is set even when no command had a
				// breakpoint, because this branch does not check breakPointCleared.
				if( breakPointCleared == true && !isClientConnected)
                {
					taskViewer_OnTaskUpdate(TaskActions.None);
				}
				else if(isClientConnected && taskViewer != null && taskViewer.NormalView != null)
                {
					taskViewer.NormalView.BreakAddedButNotSaved = true;
                }

			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_ShowingVar, String.Empty, error);
			}	
		}

		private void SaveCurrentTask(object sender, EventArgs e)
		{ 
			try
			{
				if (GetTaskViewer() == null)
				{
					return;
				}

				TaskViewer viewer = GetTaskViewer();



				if (viewer != null)
				{
					// For an empty task only Yes goes on to save; No and Cancel both return
					// without writing.
					if (viewer.Task.Commands.Count == 0)
					{
						DialogResult answer = MessageBox.Show(AppConstants.ElveRoTitle + " Editor returns empty file. Do you still want to overwrite this file", AppConstants.ElveRoTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

						if (answer != DialogResult.Yes)
						{
							return;
						}
					}


					// The code treats an empty return as success; any other text leaves the save
					// and run controls and the tab untouched.
					string message = viewer.SaveTask(true, viewer.Task);

					if (message == "")
					{ 
						// After a successful save there is nothing left to save, so Save is
						// disabled and Run is enabled.
						SetSaveControlsEnabled(false);
						SetRunControlsEnabled(true);  

						AddToRecentFiles(viewer.Task.FilePath);

						string strName = StripTaskExtension(Path.GetFileName(viewer.Task.FilePath));

						// The tab label, tooltip and unsaved marker change only when a non-empty
						// name remains after StripTaskExtension; otherwise viewer.IsSaved also
						// stays as it was.
						if (!string.IsNullOrEmpty(strName))
						{
							taskTabs.ActiveTasklabel.Text = strName;
							taskTabs.ActiveTasklabel.Tag = viewer.Task.FilePath;
							taskTabs.ActiveTasklabel.TabToolTip  = viewer.Task.FilePath;

							viewer.IsSaved  = true;
							taskTabs.ActiveTasklabel.IsTaskUnSaved = false;
							UpdateWindowTitle();
								
						}
					}
				}
			} 
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Save, String.Empty, error);
			}
		}
		 
		private void ShowDragLabel(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
		{
			try
			{
				if (GetTaskViewer() == null)
				{
					return;
				}

				if (commandTree.SelectedNode == null)
				{
					return;
				}


				// The floating drag label takes the selected command node's text and sits 10 px
				// right of the cursor, so for a cursor at (400, 300) it is placed at (410, 300).
				NormalViewControl.frmitemDrag.LabelText = commandTree.SelectedNode.Text;
				dragLocation = System.Windows.Forms.Cursor.Position;
				dragLocation.X = dragLocation.X + 10;
				NormalViewControl.frmitemDrag.Location = dragLocation;
				NormalViewControl.frmitemDrag.Visible = true;
				NormalViewControl.frmitemDrag.BringToFront();
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_CustomActionContent_Give, String.Empty, error);
			}

		}
        #region [ DealCertificateSettings ]

		/// <summary>
		/// LocalBot hides the certificate button, link and menu item. CloudBot, Factory,
		/// CommunityAssistant and CommunityAssistantTrial show them and set hasCertificate. Any
		/// other type leaves both the visibility and hasCertificate unchanged.
		/// </summary>
		private void ApplyCertificateState()
        {
			try
			{
				if (certificateType == Routines.CertificateTypes.LocalBot)
				{
					hasCertificate = false;
					certificateButton.Visible = false;
					certificateLink.Visible = false;
					certificateMenuItem.Visible = false;
				}

				else if (certificateType == Routines.CertificateTypes.CloudBot || certificateType == Routines.CertificateTypes.Factory)
				{
					hasCertificate = true;
					certificateButton.Visible = true;
					certificateLink.Visible = true;
					certificateMenuItem.Visible = true;


				}
				else if (certificateType == Routines.CertificateTypes.CommunityAssistant || certificateType == Routines.CertificateTypes.CommunityAssistantTrial)
				{
					hasCertificate = true;
					certificateButton.Visible = true;
					certificateLink.Visible = true;
					certificateMenuItem.Visible = true;

				}


				// The product title is refreshed for every certificate type, after the visibility
				// step.
				AppConstants.ElveRoTitle = Routines.GetProductTitle();
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Certificate, String.Empty, error);
			}

		}
		#endregion
		
		/// <summary>
		/// Returns true only for Yes; No and Cancel both give false.
		/// </summary>
		private bool ConfirmSaveAndContinue()
		{

			if (MessageBox.Show("You have updated the task, but the task in the task editor is not saved." + Environment.NewLine + " Do you want to Exit the task editor without saving the current changes", AppConstants.ElveRoTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// Returns 0 when there is no viewer or a tab declines to close, 1 when every TaskTab
		/// agreed, and 2 after a logged exception.
		/// </summary>
		private int CloseAllTabs()
		{
			try
			{
				if (GetTaskViewer() == null)
				{
					return 0;
				}

				bool windowActivated = false;
				// Walks from the last control down, so that indexes stay valid if closing a tab
				// removes it from taskTabs.Controls.
				for (int cnt = taskTabs.Controls.Count - 1; cnt >= 0; cnt--)
				{
					if (taskTabs.Controls[cnt].GetType() == typeof(TaskTab))
					{
						TaskTab tCloseTab = (TaskTab)taskTabs.Controls[cnt];

						// The window is brought forward once, at the first unsaved tab met, so
						// that its prompt is visible; later unsaved tabs do not activate it again.
						if (tCloseTab.IsTaskUnSaved == true && windowActivated == false)
						{
							windowActivated = true;
							ActivateWindow();
						}

						// Stops at the first tab that refuses, leaving that tab and every tab at a
						// lower index open.
						if (tCloseTab.RaiseClosing() == false)
						{
							return 0;
						}
					}

				}

				return 1;
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Error_EditTask_TotalTab, String.Empty, error);
				return 2;
			}

		}
 
		private void OnStepButtonClick(object sender, System.EventArgs e)
		{
			OnStepClick(null, null);
		}

		private void OnTabsChanged(object sender, System.EventArgs e)
		{
			// Edit and tools menus are enabled only while at least one control sits in taskTabs.
			if (taskTabs.Controls.Count == 0)
            {
				SetEditMenusEnabled(false);
            }
			else
            {
				SetEditMenusEnabled(true);
            }
		}
		private void SetEditMenusEnabled(bool isTrue)
		{
			editMenu.Enabled = isTrue;
			redoMenuItem.Enabled = isTrue;
			toolsMenu.Enabled = isTrue;
		}

		private void OnUndoClicked(object sender, System.EventArgs e)
		{
			try
			{  
				GetTaskViewer().HandleUndoRedoAction(true); //Undo
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Undo, String.Empty, error);
			}
		}

		private void OnRedoClicked(object sender, System.EventArgs e)
		{
			try
			{
				GetTaskViewer().HandleUndoRedoAction(false); //redo
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Redo, String.Empty, error);
			}
		}

		private void SetDebugMenuEnabled(bool isEnable)
		{

			debugMenu.Enabled = isEnable;
		}
		private void  SetStepMenuEnabled(bool isEnable)
		{
			feedbackMenuItem.Enabled = isEnable;
		}

		private bool HasHooksOrSnapPoints()
		{
			try
			{
				TaskViewer viewer = GetTaskViewer();

				foreach (ICommand cmd in viewer.Task.Commands)
				{
					// && binds tighter than ||, so this is true for a "system"-group command with
					// a hook, or for any command with a snap point. A non-system command with only
					// a hook does not count.
					if(( cmd.Group.ToLower() == "system") && cmd.HasHook || cmd.HasSnapPoint)
					{
						return true;
					}
				}
				return false;
			}
			catch(Exception error)
			{
				// A missing viewer throws here, which is logged and reported as no hooks or snap
				// points.
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Check_BreakPoint, String.Empty, error); 
				return false;
			}
			
		}

		/// <summary>
		/// Refreshes the actions tree, the variable manager and the form on the UI thread every
		/// 750 ms; the loop ends when the thread is aborted or the form is gone, and the empty
		/// catch absorbs that.
		/// </summary>
		private void KeepUiRefreshing()
		{
			try
			{
				while (true)
				{
					// Invoke blocks this thread until the UI thread has run the updates, so
					// refreshes never pile up faster than the UI drains them.
					this.Invoke(new MethodInvoker(delegate
					{
						commandTree.Update();
						Application.DoEvents();
						taskViewer.NormalView.VariableManager.Update();
						Application.DoEvents();
						this.Update();
						Application.DoEvents();
					}));
					Thread.Sleep(750);
				}
			}
			catch
			{ }
		}

        #region [DebugPlay]

        /// <summary>
        /// With runFromStep false, a debug run starts at the first command that is not disabled.
        /// When a client is already connected, a call sends one step instead of launching the
        /// player. A non-debug run launches the player directly.
        /// </summary>
        public void DebugPlay(bool runFromStep)
        {
            bool debugPlayFailed = false;
            TaskViewer viewer = GetTaskViewer();
            if (viewer == null)
            {
                return;
            }

            if (_isDebugPlay == false)
            {
                // A licensed non-debug run of a task with hooks or snap points switches into debug
                // mode through ToggleDebugMode. _hasBreakPointAddedTemporarily is set only here,
                // and the check below reads _isDebugPlay after the toggle.
                if (isLicensed && HasHooksOrSnapPoints())
                {
                    _isDebugPlay = false;
                    _hasBreakPointAddedTemporarily = true;
                    ToggleDebugMode();
                }
            }

            if (_isDebugPlay)
            {
                // Only one refresh thread exists per session; StopDebugSession aborts it and sets
                // it to null, so the next session starts a fresh one.
                if (refreshThread == null)
                {
                    refreshThread = new Thread(new ThreadStart(KeepUiRefreshing));
                    refreshThread.Priority = ThreadPriority.Normal;
                    refreshThread.Start();
                }

                isDebugSessionActive = true;
                if (isClientConnected == false)
                {
                    stepButton.Enabled = _isDebugPlay;
                    stepLink.Enabled = _isDebugPlay;
                    taskTabs.IsDebugStarted = true;
                    taskViewer.NormalView.IsDebugStarted = true;

                    if (!runFromStep)
                    {
                        // For commands [disabled, disabled, enabled] the index ends at 2. If every
                        // command is disabled it ends equal to Count, which ExecuteNextStep treats
                        // as the end of the task.
                        currentCommandIndex = 0;
                        while (currentCommandIndex < viewer.Task.Commands.Count)
                        {
                            // if command is not marked as disabled, then we breakout
                            // otherwise we must continue incrememnting linenumber by 1, until
                            // we find a non disabled command.
                            if (!viewer.Task.Commands[currentCommandIndex].IsDisabled)
                            {
                                break;
                            }
                            else
                            {
                                currentCommandIndex++;
                            }
                        }
                    }

                    // The Server is created only while no player has reported Ready. A non-empty
                    // error string from Start clears the debug-started flags and returns before
                    // the player is launched.
                    if (isDebuggerReady == false)
                    {
                        #region  create debug comm

                        // A server left by an earlier start that did not connect is stopped first.
                        if (communicationServer != null)
                            communicationServer.Stop();
                        // Subscribing before Start means a player that connects at once still
                        // reaches HandleClientConnected.
                        communicationServer = new Server();
                        communicationServer.OnClientConnected += new Automation.Common.Communication.Server.OnClientConnectedHandler(HandleClientConnected);
                        communicationServer.OnMessageReceived += new Automation.Common.Communication.Server.OnMessageReceivedHandler(HandleDebugMessage);
                        string returnValue = communicationServer.Start();
                        if ((String.IsNullOrEmpty(returnValue)) == false)
                        {
                            taskTabs.IsDebugStarted = false;
                            taskViewer.NormalView.IsDebugStarted = false;
                            MessageBox.Show(returnValue, AppConstants.ElveRoTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        #endregion


                    }

                }
                else
                {
                    // A true result means stepping must stop (no server, no player process, or end
                    // of task).
                    debugPlayFailed = ExecuteNextStep();
                }
            }


            if ((isClientConnected == false) && (debugPlayFailed == false))
            {
                try
                {
                    Thread.Sleep(300);

                    // ActivateMatchingTab later compares viewers against this path to find the
                    // window of the running task.
                    runningTaskPath = viewer.Task.FilePath;

                    CommonMethods.Start(viewer.Task.FilePath, _isDebugPlay, runFromStep, currentCommandIndex);

                    Thread.Sleep(300);

                }
                catch (Exception error)
                {
                    Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Debug, String.Empty, error);
                    MessageBox.Show(error.Message, error.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);

                }

                // A plain run re-enables the run controls right after the launch; a debug run
                // leaves them to the debug session.
                if (_isDebugPlay == false)
                {
                    SetRunControlsEnabled(true);
                }

            }


        }

        #endregion

		/// <summary>
		/// Steps until a breakpoint, the end of the task, a step that cannot be sent, or until the
		/// player is no longer ready or connected.
		/// </summary>
		private void StepUntilBreak()
		{
			while (CanContinueRun() && isDebuggerReady && isClientConnected)
			{
				if (ExecuteNextStep())
					break;
			}

			// debugOnStartup is cleared however the loop ended.
			debugOnStartup = false;
		}

		/// <summary>
		/// Returns false for index -1, the end the player reports, or when the current command has
		/// a breakpoint. Any other index, including one equal to Count, returns true, and
		/// ExecuteNextStep then returns true to end StepUntilBreak.
		/// </summary>
		private bool CanContinueRun()
		{
			if (currentCommandIndex.Equals(-1))
				return false;

			TaskViewer viewer = GetTaskViewer();
			if (currentCommandIndex >= 0 && currentCommandIndex < viewer.Task.Commands.Count && viewer.Task.Commands[currentCommandIndex].HasBreakPoint)
			{
				return false;
			}

			return true;

		}

		/// <summary>
		/// With no ConsolePlayer process running, CheckDebugProcess ends the session locally; with
		/// one running and connected, a KILL message is sent to it.
		/// </summary>
		private void PingDebugServer()
		{
			try
			{
				if ((null == communicationServer))
				{
					return;
				}

				Process[] processes = Process.GetProcessesByName("ConsolePlayer");
				if (processes.Length <= 0)
				{
					CheckDebugProcess();
				}
				else
				{
					if (communicationServer.IsConnected)
					{
						Message message = new Message();
						message.ActionName = Message.Actions.KILL;
						communicationServer.SendMessage(message);
						Thread.Sleep(50);
					}
				}
			}

			catch
			{ }
		}

		/// <summary>
		/// Returns true when the caller must stop stepping: no server, no player process, index -1
		/// (the session is stopped first), or an index past the last command. Returns false after a
		/// Continue has been acknowledged or the connection dropped, and after the not-started
		/// error. For example, index 3 in a 3-command task returns true without sending anything.
		/// </summary>
		private bool ExecuteNextStep()
		{
			if (communicationServer == null)
			{
				return true;
			}
			Process[] processes = Process.GetProcessesByName("ConsolePlayer");
			if (processes.Length <= 0)
			{
				CheckDebugProcess();
				return true;
			}
			Thread.Sleep(100);
			if (currentCommandIndex <= -1)
			{
				StopDebugSession();
				return true;
			}
			if (communicationServer.IsConnected)
			{
				SyncActiveTab();


				TaskViewer viewer = GetTaskViewer();

				if (currentCommandIndex >= viewer.Task.Commands.Count)
				{
					return true;
				}
				SyncDebugLine();
				// Before Continue, the player is told to drop the current command's hook and then
				// its snap point, with 50 ms between sends.
				if ((currentCommandIndex >= 0) && (viewer.Task.Commands[currentCommandIndex].HasHook))
				{
					Message removeHookMessage = new Message();
					removeHookMessage.ActionName = Message.Actions.RemoveHook;
					communicationServer.SendMessage(removeHookMessage);
					Thread.Sleep(50);
				}
				if ((currentCommandIndex >= 0) && (viewer.Task.Commands[currentCommandIndex].HasSnapPoint))
				{
					Message removeSnapPointMessage = new Message();
					removeSnapPointMessage.ActionName = Message.Actions.RemoveSnapPoint;
					communicationServer.SendMessage(removeSnapPointMessage);
					Thread.Sleep(50);
				}
				Message message = new Message();
				message.ActionName = Message.Actions.Continue;
				// Cleared before sending, so an acknowledgment left from the previous step cannot
				// end this wait early.
				isAcknowledged = false;
				communicationServer.SendMessage(message);

				DateTime start = DateTime.Now;
				if (currentCommandIndex != -1)
				{
					// Waits until the player answers with KILL, which HandleDebugMessage turns
					// into isAcknowledged, resending Continue every 2 seconds while no answer
					// arrives, or until the player's connection closes. On the UI thread the
					// queued messages run meanwhile, so an Invoke of the comm thread can finish.
					Server server = communicationServer;
					while (!isAcknowledged && server.IsConnected)
					{
						Thread.Sleep(100);
						if (!InvokeRequired)
							Application.DoEvents();
						if ((DateTime.Now - start).TotalSeconds > 2)
						{
							server.SendMessage(message);
							Thread.Sleep(100);
							start = DateTime.Now;
						}
					}
					return false;
				}

				return false;
			}
			else
			{
				MessageBox.Show("Debugger not started properly. Stop and start the debugger.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Clearing both flags ends the StepUntilBreak loop, whose condition needs both of
				// them.
				isClientConnected = false;
				isDebuggerReady = false;
			}
			return false;
		}

		/// <summary>
		/// Brings the running task's window forward, then redraws the current line on the UI
		/// thread. Failures of the redraw Invoke are logged rather than raised.
		/// </summary>
		private void SyncDebugLine()
		{
			SyncActiveTab();
			try
			{
				this.Invoke(new NotifyHandler(RefreshDebugLine));
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Update_Command_Debug, String.Empty, error);
			}
		}

		/// <summary>
		/// Exceptions from this Invoke are not caught here and reach the caller.
		/// </summary>
		private void SyncActiveTab()
		{
			this.Invoke(new ActionHandler(ActivateMatchingTab));
		}

		#region "Debug Comm Thread"

		/// <summary>
		/// Called when the player reports Ready. It reads the watch names on the UI thread, from
		/// the expert viewer or from the normal view's variable manager, adds each as a key with an
		/// empty value, and sends them in one ShowVarAll. A null list sends nothing.
		/// </summary>
		private void SendVariableNames()
		{
			if (communicationServer == null)
			{
				return;
			}
			if (communicationServer.IsConnected)
			{
				Message messageShowVariable = new Message();
				messageShowVariable.ActionName = Message.Actions.ShowVarAll;
				string[] watchVariables = null;

				if (taskViewer.IsExpert)
				{
					watchVariables = (string[])taskViewer.Invoke(new ArgumentsProvider(GetWatchVariables));
				}
				else
				{
					watchVariables = (string[])taskViewer.NormalView.VariableManager.Invoke(new ArgumentsProvider(GetWatchVariables));
				}

				if (watchVariables != null)
				{
					foreach (string variable in watchVariables)
					{
						messageShowVariable.Parameters.Add(variable, "");
					}

					communicationServer.SendMessage(messageShowVariable);
				}
			}
			else
			{
				MessageBox.Show("Debugger not started properly. Stop and start the debugger.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The current line is synced and the connection flags are set before ContinuePlay is
		/// queued onto the UI thread.
		/// </summary>
		private void HandleClientConnected()
		{
			SyncDebugLine();
			isClientConnected = true;
			_isVariableUpdated = false;
			if (GetTaskViewer() != null)
			{
				this.Invoke(new MethodInvoker(ContinuePlay));
			}
		}

		private void RefreshDebugLine()
		{
			try
			{
				if (GetTaskViewer() != null)
				{
					TaskViewer viewer = GetTaskViewer();
					viewer.RefreshDebugLine(currentCommandIndex);
				}
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Update_LineUI, String.Empty, error);
			}
		}

		private void ActivateMatchingTab()
		{
			try
			{
				if (GetTaskViewer() != null)
				{
					TaskViewer viewer = GetTaskViewer();
					// Nothing is searched while the active viewer already shows the running task.
					// Otherwise the first MDI child whose first control holds a task at
					// runningTaskPath is selected.
					if (runningTaskPath != viewer.Task.FilePath)
					{
						foreach (Form frm in this.MdiChildren)
						{
							if ((frm != null) && (frm.Controls.Count > 0))
							{
								viewer = (TaskViewer)frm.Controls[0];
								if (viewer.Task != null)
								{
									if (runningTaskPath.Equals(viewer.Task.FilePath))
									{
										frm.Select();
										break;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Select_CurrentTask, String.Empty, error);
				Console.WriteLine(error.Message);
			}
		}		

		/// <summary>
		/// Order: abort the refresh thread, refresh debug state on the UI thread, reset the session
		/// flags, stop and detach the Server, then reset the task list. The inner try lets
		/// ResetTaskList run even if stopping the Server throws.
		/// </summary>
		private void StopDebugSession()
		{
			try
			{


				if ((refreshThread != null && refreshThread.IsAlive))
				{
					refreshThread.Abort();


					refreshThread = null;
				}
				this.Invoke(new MethodInvoker(RefreshDebugState));

				try
				{
					debugOnStartup = false;
					isClientConnected = false;
					isDebugSessionActive = false;
					isDebuggerReady = false;
					if (communicationServer != null)
					{
						communicationServer.Stop();
						// Removing with new delegate instances works because delegate equality
						// compares the target and the method.
						communicationServer.OnClientConnected -= new Automation.Common.Communication.Server.OnClientConnectedHandler(HandleClientConnected);
						communicationServer.OnMessageReceived -= new Automation.Common.Communication.Server.OnMessageReceivedHandler(HandleDebugMessage);
						communicationServer = null;
					}
				}
				catch (Exception error)
				{
					Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Stop_DebugComponent, String.Empty, error);
				}

				this.Invoke(new MethodInvoker(ResetTaskList));
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Updating_Stop, String.Empty, error);
			}
		}

		/// <summary>
		/// A running, connected player is asked to end with Kill; in every other case the session
		/// is ended locally.
		/// </summary>
		private void CheckDebugProcess()
		{
			try
			{
				Process[] processes = Process.GetProcessesByName("ConsolePlayer");
				if (processes.Length > 0 && communicationServer != null && communicationServer.IsConnected)
				{
					Message messageKill = new Message();
					messageKill.ActionName = Message.Actions.Kill;
					communicationServer.SendMessage(messageKill);
				}
				else
				{
					StopDebugSession();
				}
			}
			catch (Exception error)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppError.Err_EditTask_Stop_DebugPlay, String.Empty, error);
			}
		}

		private void HandleDebugMessage(Message msg)
		{
			// ShowVarAll, RemoveHook and Kill messages need no action here.
			switch (msg.ActionName)
			{
				case Message.Actions.ShowVarAll:
				case Message.Actions.RemoveHook:
				case Message.Actions.Kill:
					break;

				case Message.Actions.Ready:
					SendVariableNames();
					// Names are sent before the ready flag is set, so a step cannot begin before
					// the player has the watch list.
					isDebuggerReady = true;
					return;

				case Message.Actions.HookEvent:
					// BeginInvoke queues the work without waiting, so the receiving thread is not
					// held while the UI thread may be busy in ExecuteNextStep's wait.
					this.BeginInvoke(new MethodInvoker(RunOrContinue));
					return;

				case Message.Actions.CurLineNumber:
					// For example, LineNumber "5" makes command 5 current and queues
					// InitializeSession, while "-1" ends the session at once.
					currentCommandIndex = System.Convert.ToInt32(msg.Parameters["LineNumber"]);
					if (currentCommandIndex.Equals(-1))
					{
						StopDebugSession();
						return;
					}
					this.BeginInvoke(new MethodInvoker(InitializeSession));
					return;

				case Message.Actions.Variables:
					ForwardWatchValues(msg);
					break;

				case Message.Actions.ShowVar:
					TaskViewer viewer = GetTaskViewer();
					// The image is replaced only when the current command already has an
					// OriginalImage parameter and the message names a file that exists.
					if ((viewer.Task.Commands[currentCommandIndex].Parameters["OriginalImage"] != null)
						&& (msg.Parameters != null)
						&& (msg.Parameters.Count > 0))
					{

						string path = msg.Parameters["File"];
						if (File.Exists(path))
						{

							viewer.Task.Commands[currentCommandIndex].SetParameter("OriginalImage", Image.FromFile(path));
							_isVariableUpdated = true;
						}
					}
					break;

				case Message.Actions.ShowVarCommand:

					viewer = GetTaskViewer();
					if ((msg.Parameters != null) && (msg.Parameters.Count > 0))
					{
						foreach (KeyValuePair<string, string> p in msg.Parameters)
						{

							// Every received parameter is written onto the current command,
							// replacing values that have the same key.
							viewer.Task.Commands[currentCommandIndex].SetParameter(p.Key, p.Value);
						}

						_isVariableUpdated = true;

					}
					break;

				case Message.Actions.KILL:
					// This releases the wait loop in ExecuteNextStep.
					isAcknowledged = true;
					break;
			}
		}

		private void ForwardWatchValues(Message msg)
		{
			// Invoke runs the update on taskViewer's thread and blocks until it finishes.
			taskViewer.Invoke(new TaskEditor.UpdateWatchValuesDelegate(UpdateWatchValues), msg.Parameters);
		}

		private void UpdateWatchValues(SerializableDictionary<string, string> values)
		{
			// Expert mode updates the viewer's own watch list; otherwise the normal view's list is
			// updated.
			if (taskViewer.IsExpert)
			{
				taskViewer.UpdateWatchVariableValues(values);
				return;
			}

			taskViewer.NormalView.UpdateWatchVariableValues(values);
		}


        #endregion
        #endregion
    }
}
