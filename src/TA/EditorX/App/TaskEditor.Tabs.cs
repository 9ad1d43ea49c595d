/*
 * Manages the editor's task tabs. It opens tasks from files or creates blank ones in new tabs,
 * moves between tabs with the mouse wheel, saves tabs, and switches the save, run and debug
 * controls in response to viewer events. OnOpenTaskClick passes each chosen file to OpenTaskTab.
 * OpenTaskTab first checks ActivateIfAlreadyOpen, then loads the Task, asks for a password if one
 * is needed, and builds and wires a TaskTab. Wheel navigation assumes that each tab's Index equals
 * its insertion position. Viewer edits mark the active tab unsaved with a trailing asterisk, and a
 * successful SaveTaskTab turns the controls back to run mode. Clicks and drags in the command tree
 * turn nodes into command ids for the viewer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Automation.Core.TaskModel;
using Automation.Common;
using Automation.Core.Shared.Enums;
using TA.EditorX.Controller;
using TA.CustomControls;

namespace TA.EditorX.App
{
	public partial class TaskEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns true when a tab was opened or an existing one was activated. It returns false
		/// while a client is connected, when expert syntax is invalid, when loading or the password
		/// prompt fails, or when an exception occurs. A filename that does not exist, including
		/// null or empty, produces a blank task with a generated name.
		/// </summary>
		private bool OpenTaskTab(string str, bool setAlwaysNormal, string filename)
		{
			try
			{
				// While a client is connected, the method returns without showing the user any
				// message.
				if (isClientConnected)
				{
					return false;
				}
				bool loadedFromFile = false;
				// When the expert view holds invalid syntax, opening is blocked until the syntax
				// is valid.
				if (taskViewer.IsExpert && (!taskViewer.ExpertView.ValidSyntax))
				{
					MessageBox.Show(ControllerConstants.SwitchingErrorMessage, Routines.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return false;
				}
				// If the file is already open, that tab is activated instead of loading a second
				// copy, and the loading form is hidden because no load follows.
				if (((GetTaskViewer() != null) && !string.IsNullOrEmpty(filename)) && ActivateIfAlreadyOpen(filename))
				{
					loadingForm.Hide();
					System.Windows.Forms.Application.DoEvents();
					return true;
				}
				Task task = null;
				DialogResult dr;

				if (System.IO.File.Exists(filename))
				{
					// An existing file is loaded in Edit mode, and the new-task button is disabled
					// through both of its enabled properties.
					task = new Task(filename, TaskOpenModes.Edit);
					newTaskButton.Enabled = false;
					newTaskButton.ButtonEnabled = false;
					// A wrong-task result shows a message and opening continues. A file-in-use
					// result continues silently. Any other error closes the task and returns
					// false.
					if (!string.IsNullOrEmpty(task.LastErrorMessage))
					{
						// The wrong-task and unrecognized checks compare the lowercased message,
						// but the file-in-use check compares exact case.
						if (task.LastErrorMessage.ToLower().Equals(AppConstants.result_WrongTask))
						{
							MessageBox.Show(AppConstants.msg_WrongTaskFiles, AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						else if (!task.LastErrorMessage.Equals(AppConstants.result_FileinUse))
						{
							loadingForm.Hide();
							System.Windows.Forms.Application.DoEvents();

							if (task.LastErrorMessage.ToLower().StartsWith(AppConstants.result_Unrecognized))
							{
								MessageBox.Show(AppConstants.msg_CorruptedTaskFile, AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else
							{
								MessageBox.Show(task.LastErrorMessage, AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
							if (task != null)
							{
								task.Close();
							}
							// The editor is hidden when no tab is left to show.
							if (taskTabs.Controls.Count == 0)
							{
								Hide();
							}

							return false;
						}
					}

					// The loading form is hidden while the login box is shown and shown again
					// afterwards. The task returned by ShowLoginBox replaces the current one, and
					// its error text is checked only after OK.
					if (task.IsPasswordRequired(PasswordOptions.Open))
					{
						dr = DialogResult.Cancel;
						loadingForm.Hide();
						System.Windows.Forms.Application.DoEvents();

						task = taskController.ShowLoginBox(filename, task, ref dr);
						if (dr == DialogResult.OK)
						{
							if (task.LastErrorMessage.Trim().Length > 0)
							{
								MessageBox.Show(task.LastErrorMessage, AppConstants.msg_Common_Errorcaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								task.Close();
								return false;
							}
						}
						else
						{
							// Cancelling the login abandons the open, and the editor is hidden if
							// no tabs exist.
							if (taskTabs.Controls.Count == 0)
							{
								Hide();
							}
							return false;
						}

						loadingForm.Show();
						System.Windows.Forms.Application.DoEvents();
					}
					loadedFromFile = true;
				}
				else
				{
					task = new Task();
				}
				TaskTab taskTab = new TaskTab();
				// Only a tab loaded from a file is explicitly marked saved; a blank task keeps the
				// tab's default state.
				if (loadedFromFile)
				{
					taskTab.IsTaskUnSaved = false;
				}

				System.Windows.Forms.Application.DoEvents();

				taskTab.BackColor = System.Drawing.Color.FromArgb(209, 167, 119);
				taskTab.BeforeTabChanged += new TaskTab.TabChanged(OnTaskDeactivate);
				taskTab.OnTaskActivate += new TaskTab.TaskActivateDelegate(OnTaskActivated);
				taskTab.OnClosing += new TaskTab.ClosingDelegate(OnTaskClosing);
				taskTab.Visible = true;
				// Index is the count before Add, so tabs are numbered 0 to n-1 in insertion order.
				// FindTabByIndex and the wheel navigation depend on this numbering.
				taskTab.Index = taskTabs.Controls.Count;
				taskTabs.Controls.Add(taskTab);
				taskTabs.EnsureVisible(taskTab);
				// The task is assigned only after the tab has been added to the strip.
				taskTab.Task = task;

				System.Windows.Forms.Application.DoEvents();

				string taskName;
				if (System.IO.File.Exists(filename))
				{
					// If stripping the extension leaves an empty name, the tab keeps its default
					// text and Tag.
					taskName = StripTaskExtension(Path.GetFileName(filename));
					if (!string.IsNullOrEmpty(taskName))
					{
						taskTab.Text = taskName;
						taskTab.Tag = filename;
						taskTab.TabToolTip = filename;
					}
				}
				else
				{
					// A blank task is named from the editor_TaskName format and GetNextTabIndex.
					// Its Tag and tooltip hold this name instead of a path.
					taskTab.Text = string.Format(AppConstants.editor_TaskName, this.GetNextTabIndex());
					taskTab.Tag = taskTab.Text;
					taskTab.TabToolTip = taskTab.Text;
				}

				System.Windows.Forms.Application.DoEvents();

				if (File.Exists(filename))
				{
					// The viewer opens the task only when it is backed by an existing file.
					taskViewer.OpenTask();
				}

				// Normal mode starts with save controls enabled and run controls disabled;
				// otherwise the reverse.
				if (setAlwaysNormal)
				{
					this.SetSaveControlsEnabled(true);
					this.SetRunControlsEnabled(false);
				}
				else
				{
					this.SetSaveControlsEnabled(false);
					this.SetRunControlsEnabled(true);
				}
				taskTab.Show();
				this.FocusTaskViewer();

				GC.Collect();
			}
			catch (Exception ex)
			{
				// On any failure the loading form is hidden, the error is logged and shown, and
				// false is returned.
				loadingForm.Hide();
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_CreatingNewTaskTabHeader, "", ex);
				MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			return true;
		}

		/// <summary>
		/// A negative delta (wheel down) moves to the next tab, and a positive delta moves to the
		/// previous one. A delta of zero does nothing.
		/// </summary>
		private void OnTabMouseWheel(object sender, MouseEventArgs e)
		{
			if (e.Delta < 0)
			{
				ActivateNextTab();
			}
			if (e.Delta > 0)
			{
				ActivatePreviousTab();
			}
		}

		/// <summary>
		/// The method finds the active tab, deactivates it, and activates the next control in tab
		/// order. Only the first active tab found is handled.
		/// </summary>
		private void ActivateNextTab()
		{
			foreach (TaskTab tab in taskTabs.Controls)
			{
				if (tab.IsActive)
				{
					tab.IsActive = false;
					TaskTab nextTab = (TaskTab)taskTabs.GetNextControl(tab, true);
					if (nextTab != null)
					{
						// This scrolls the visible window by one tab. For example, with 4 visible
						// tabs and a next Index of 6, the tab with Index 2 is hidden before index
						// 6 is activated.
						if (nextTab.Index > taskTabs.GetVisibleTabCount - 1)
						{
							TaskTab hideTab = FindTabByIndex(nextTab.Index - taskTabs.GetVisibleTabCount);
							hideTab.Visible = false;
							nextTab.TabActivate();
						}
						else
						{
							nextTab.TabActivate();
						}
					}
					else
					{
						// With no next tab, the current tab is reactivated, so the tabs do not
						// wrap around.
						tab.TabActivate();
					}
					taskTabs.EnsureVisible(nextTab);
					break;
				}
			}
		}

		/// <summary>
		/// A linear search that returns null when no tab has the given index.
		/// </summary>
		private TaskTab FindTabByIndex(int index)
		{
			foreach (TaskTab tab in taskTabs.Controls)
			{
				if (tab.Index == index)
				{
					return tab;
				}
			}
			return null;
		}

		private void ActivatePreviousTab()
		{
			foreach (TaskTab tab in taskTabs.Controls)
			{
				// On tab 0 the condition fails and nothing changes, so there is no wrap to the
				// last tab.
				if (tab.IsActive && tab.Index > 0)
				{
					TaskTab prevTab = FindTabByIndex(tab.Index - 1);
					tab.IsActive = false;
					prevTab.TabActivate();
					// Making the previous tab visible undoes a tab hidden earlier by
					// ActivateNextTab.
					prevTab.Visible = true;
					taskTabs.EnsureVisible(prevTab);
					break;
				}
			}
		}

		/// <summary>
		/// The decision comes from taskViewer.IsVisualize rather than from the parameter: controls
		/// are disabled while visualizing and enabled otherwise.
		/// </summary>
		private void OnVisualizeChanged(bool toogle)
		{
			if (taskViewer.IsVisualize)
			{
				SetControlsEnabled(false);
			}
			else
			{
				if (!taskViewer.IsVisualize)
				{
					SetControlsEnabled(true);
				}
			}
		}

		private void SetControlsEnabled(bool value)
		{
			// When the debug view link shows the shortcut-less text, the full debug control set is
			// switched. Otherwise only the debug view button and link are switched.
			if (debugViewLink.Text.Equals(AppConstants.TextWithOutShortCut))
			{
				debugViewButton.Enabled = value;
				debugViewLink.Enabled = value;
				debugLink.Enabled = value;
				debugButton.Enabled = value;

				// The step controls always end up disabled. If value is true they receive !value,
				// which is false. If value is false they receive value, which is also false.
				if (value)
				{
					stepLink.Enabled = !value;
					stepButton.Enabled = !value;
				}
				else
				{
					stepLink.Enabled = value;
					stepButton.Enabled = value;
				}

				clearBreakpointsLink.Enabled = value;
				continueButton.Enabled = value;
				stopLink.Enabled = value;
				stopButton.Enabled = value;
				debugHintLabel.Visible = value;
				continueMenuItem.Enabled = value;
				stepMenuItem.Enabled = value;
				stepIntoMenuItem.Enabled = value;
				runFromStepMenuItem.Enabled = value;
				stopDebugMenuItem.Enabled = value;
			}
			else
			{
				debugViewButton.Enabled = value;
				debugViewLink.Enabled = value;
			}

			debugViewMenuItem.Enabled = value;
			certificateButton.Enabled = value;
			certificateLink.Enabled = value;

			// Run controls stay off for an unsaved active tab whatever value is.
			if (taskTabs.ActiveTasklabel != null && taskTabs.ActiveTasklabel.IsTaskUnSaved)
			{
				runButton.ButtonEnabled = false;
				startDebuggingMenuItem.Enabled = false;
				runTaskMenuItem.Enabled = false;
			}
			else
			{
				runButton.ButtonEnabled = value;
				startDebuggingMenuItem.Enabled = value;
				runTaskMenuItem.Enabled = value;
			}
		}

		public void taskViewer_OnRunFromStep(int index)
		{
			try
			{
				// Run controls stay disabled unless the debug start at the given step succeeds.
				SetRunControlsEnabled(false);
				// TryStartDebugAt receives the step index unchanged. Exceptions are only logged,
				// so the run controls can stay disabled.
				if (TryStartDebugAt(index))
				{
					SetRunControlsEnabled(true);
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_RunFromStepheading, string.Empty, ex);
			}
		}

		public void taskViewer_OnDebugEnabled(bool flag)
		{
			try
			{
				// The flag is ignored; each call flips the debug mode.
				ToggleDebugMode();
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_ActiveTabIndexChangedHeader, string.Empty, ex);
			}
		}

		public void taskViewer_OnTaskUpdate(TaskActions action)
		{
			try
			{
				// When a command is added to a tab that is already unsaved, the method returns
				// early and skips the viewer update and the control switch below.
				if (action == TaskActions.CommandAdded)
				{
					if (taskTabs.ActiveTasklabel.IsTaskUnSaved)
					{
						return;
					}
					taskTabs.ActiveTasklabel.IsTaskUnSaved = true;
				}
				else if (action == TaskActions.CommandEdited)
				{
					// Disabling the save controls here is overridden by the enable at the end
					// whenever a viewer exists.
					SetSaveControlsEnabled(false);
				}

				if (GetTaskViewer() != null)
				{
					TaskViewer taskViewer = GetTaskViewer();
					taskViewer.IsSaved = false;

					// The asterisk is appended only once, however many edits occur.
					if (!taskTabs.ActiveTasklabel.Text.EndsWith("*"))
					{
						taskTabs.ActiveTasklabel.Text = taskTabs.ActiveTasklabel.Text + "*";
					}
					// Whenever a viewer exists, the final state is save controls on and run
					// controls off, including after the edit branch above.
					SetSaveControlsEnabled(true);
					SetRunControlsEnabled(false);
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_UpdatingXMLTree, string.Empty, ex);
			}
		}

		public void taskViewer_OnEnableDisableSnapImage(bool toggle)
		{
			// The flag is stored first, and then the click handler for the snap toggle is called
			// with null sender and args.
			snapImagesOn = toggle;
			OnSnapToggleClick(null, null);
		}

		public void taskViewer_OnEnableDisableVarWatch(bool toggle)
		{
			// In the same way as the snap toggle, the flag is set and then the watch toggle
			// handler is called with null arguments.
			varWatchOn = toggle;
			OnWatchToggleClick(null, null);
		}

		private bool ActivateIfAlreadyOpen(string taskFilename)
		{
			try
			{
				foreach (TaskTab tab in taskTabs.Controls)
				{
					// Uses exact, case-sensitive string equality on the path, so the same file
					// written with different case or relative form does not match.
					if (taskFilename.Equals(tab.Task.FilePath))
					{
						tab.TabActivate();
						taskTabs.EnsureVisible(tab);
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				// A failure is logged and returns false, so the caller goes on to open a new tab.
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_CheckingOpenedTaskHeader, string.Empty, ex);
				return false;
			}
		}

		private void OnFormResize(object sender, EventArgs e)
		{
			ResizeLayout();
			// ResizeLayout already recomputes the visible tabs; maximizing repeats this and
			// scrolls to the active tab.
			if (WindowState == FormWindowState.Maximized)
			{
				taskTabs.ResetVisibleCount();
				taskTabs.EnsureVisible(taskTabs.ActiveTasklabel);
			}
		}

		private void ResizeLayout()
		{
			try
			{
				// Heights are derived from the toolbar. For example, toolbar 600 gives radioPanel
				// 595. With a navigation top of 10 and a height of 40, viewerPanel becomes 537,
				// categoryPanel 540 and commandTree 535.
				radioPanel.Height = toolbarPanel.Height - 5;
				viewerPanel.Top = navigationPanel.Top + navigationPanel.Height;
				categoryPanel.Top = navigationPanel.Top + navigationPanel.Height;
				viewerPanel.Height = radioPanel.Height - navigationPanel.Top - navigationPanel.Height - 8;
				categoryPanel.Height = radioPanel.Height - navigationPanel.Top - navigationPanel.Height - 5;
				commandTree.Height = viewerPanel.Height - 2;
				// The debug panel exactly overlays the viewer panel.
				debugPanel.Size = viewerPanel.Size;
				debugPanel.Location = viewerPanel.Location;
				// The menu button is pinned 15 pixels left of the tab strip's right edge.
				menuButton.Location = new System.Drawing.Point(taskTabs.Location.X + taskTabs.Width - 15, menuButton.Location.Y);
				taskTabs.ResetVisibleCount();
				taskTabs.EnsureVisible(taskTabs.ActiveTasklabel);
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_ResizingMainForm, string.Empty, ex);
			}
		}

		private void OnViewModeChanged(object sender, EventArgs e)
		{
			try
			{
				// The tree selector shows the command tree and viewer panel; any other selection
				// shows the category panel.
				if (viewModeBox.SelectedValue == viewModeBox.TaskTreeTabSelector)
				{
					categoryPanel.Visible = false;
					commandTree.Visible = true;
					viewerPanel.Visible = true;
				}
				else
				{
					categoryPanel.Visible = true;
					commandTree.Visible = false;
					viewerPanel.Visible = false;
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_ActiveTabIndexChangedHeader, string.Empty, ex);
			}
		}

		/// <summary>
		/// Only top-level nodes are sorted. Their texts are sorted with the default string
		/// comparison, and each node whose text matches position i is moved to index i, giving
		/// quadratic cost.
		/// </summary>
		private void SortTreeNodes(TreeView tree)
		{
			try
			{
				string[] sortedStrings = new string[tree.Nodes.Count];
				int x;
				for (x = 0; x < tree.Nodes.Count; x++)
				{
					sortedStrings[x] = tree.Nodes[x].Text;
				}
				System.Array.Sort(sortedStrings);
				int i;
				int j;
				TreeNode nodetemp;
				for (i = 0; i < sortedStrings.Length; i++)
				{
					for (j = 0; j < tree.Nodes.Count; j++)
					{
						if (tree.Nodes[j].Text.Equals(sortedStrings[i]))
						{
							nodetemp = tree.Nodes[j];
							tree.Nodes.RemoveAt(j);
							tree.Nodes.Insert(i, nodetemp);
						}
					}
				}
				// Each top-level node's selected image matches its normal image, and each child is
				// given the same fixed selected image index.
				foreach (TreeNode node in tree.Nodes)
				{
					node.SelectedImageIndex = node.ImageIndex;
					if (node.Nodes != null)
					{
						foreach (TreeNode node2 in node.Nodes)
						{
							node2.SelectedImageIndex = 53;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_SortingTree, string.Empty, ex);
			}
		}

		private void UpdateViewVisibility(object sender, EventArgs e)
		{
			try
			{
				// Expert mode leaves the panels untouched. Otherwise the view follows the selector
				// as in OnViewModeChanged, and the debug panel is also hidden.
				if (!taskViewer.IsExpert)
				{
					if (viewModeBox.SelectedValue == viewModeBox.TaskTreeTabSelector)
					{
						categoryPanel.Visible = false;
						commandTree.Visible = true;
						viewerPanel.Visible = true;
					}
					else
					{
						categoryPanel.Visible = true;
						commandTree.Visible = false;
						viewerPanel.Visible = false;
					}
					debugPanel.Visible = false;
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_ActiveTabIndexChangedHeader, string.Empty, ex);
			}
		}

		private void OnDebugViewClick(object sender, EventArgs e)
		{
			ToggleDebugMode();
		}

		private void OnOpenTaskClick(object sender, System.EventArgs e)
		{
			try
			{
				using (OpenFileDialog openFileDialog = new OpenFileDialog())
				{
					// The dialog starts in the last-used folder, or in the personal documents
					// folder if that folder is gone. The filter shows only task-extension files
					// under the product name.
					if (Directory.Exists(configFilePath))
					{
						openFileDialog.InitialDirectory = configFilePath;
					}
					else
					{
						openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					}
					openFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}", Routines.GetProductName(false), EnvironmentVariables.EXT_TASKFILE);

					openFileDialog.Multiselect = true;
					if (openFileDialog.ShowDialog(this) == DialogResult.OK)
					{
						try
						{
							Cursor = Cursors.WaitCursor;
							loadingForm.Show();
							System.Windows.Forms.Application.DoEvents();
							string[] fileNames = openFileDialog.FileNames;

							foreach (string filename in fileNames)
							{
								// The first file that fails the path check aborts all remaining
								// files. Files opened before it stay open, and the finally block
								// still resets the form and cursor.
								if (!Routines.IsValidAAPath(filename))
								{
									loadingForm.Hide();
									MessageBox.Show(string.Format(AppConstants.msg_TaskNotFromApplicationPath, Routines.GetApplicationPath() + ".aa"), AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
									return;
								}

								if (OpenTaskTab(System.IO.Path.GetFileNameWithoutExtension(filename), false, filename))
								{
									// A file joins the recent list only if it opened successfully,
									// but its folder is remembered either way.
									AddToRecentFiles(filename);
								}

								configFilePath = System.IO.Path.GetDirectoryName(filename);
								SaveConfigFilePath();
							}
						}
						finally
						{
							loadingForm.Hide();
							Cursor = Cursors.Default;
						}
					}
				}
			}
			catch (Exception ex)
			{
				loadingForm.Hide();
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_CreatingNewTask, string.Empty, ex);
			}
		}

		private void FocusTaskViewer()
		{
			TaskViewer taskViewer = GetTaskViewer();
			if (taskViewer != null)
			{
				// BeginInvoke queues SetFocus until pending messages are processed, so focus is
				// set after the tab has been shown.
				taskViewer.BeginInvoke(new System.Windows.Forms.MethodInvoker(taskViewer.SetFocus));
			}
		}

		private void ReviewUnsavedTabs()
		{
			try
			{
				// The active tab is captured first so it can be restored after the loop has
				// activated each unsaved tab in turn.
				TaskTab taskTab = taskTabs.ActiveTasklabel;
				// Iterates from the last control to the first and skips any control that is not a
				// TaskTab. Each unsaved tab is activated and saved through the current-task save
				// handler.
				for (int num = taskTabs.Controls.Count - 1; num >= 0; num--)
				{
					if (taskTabs.Controls[num].GetType() == typeof(TaskTab))
					{
						TaskTab taskTab2 = (TaskTab)taskTabs.Controls[num];
						if (taskTab2.IsTaskUnSaved)
						{
							taskTab2.TabActivate();
							taskTabs.EnsureVisible(taskTab2);
							SaveCurrentTask(null, null);
							System.Windows.Forms.Application.DoEvents();
						}
					}
				}
				taskTab.TabActivate();
				taskTabs.EnsureVisible(taskTab);
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_CheckingUnsavedTask, string.Empty, ex);
			}
		}

		private bool SaveTaskTab(TaskTab selectedTab)
		{
			try
			{
				// GetTaskViewer only gates the call; the save itself goes through the taskViewer
				// field.
				if (GetTaskViewer() == null)
				{
					return false;
				}
				string saveResult;
				if (taskViewer != null)
				{
					if (taskViewer.ExpertView.Visible && taskViewer.IsExpert && !taskViewer.ExpertView.ValidSyntax)
					{
						MessageBox.Show(ControllerConstants.SwitchingErrorMessage, Routines.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return false;
					}
					saveResult = taskViewer.SaveTask(false, selectedTab.Task);
					// An empty result string means success: controls switch to run mode, the file
					// goes into the recent list, and the viewer is marked saved.
					if (saveResult.Length.Equals(0))
					{
						SetSaveControlsEnabled(false);
						SetRunControlsEnabled(true);
						AddToRecentFiles(selectedTab.Task.FilePath);
						taskViewer.IsSaved = true;
						return true;
					}
					// File-in-use and corrupt-file results return false without a message, because
					// the save call is expected to have reported them.
					if (!saveResult.Equals(AppConstants.result_FileinUse) && !saveResult.Equals(AppConstants.result_CorruptFile))
					{
						MessageBox.Show(saveResult, AppConstants.title_MsgboxElveRo, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_SavingTaskCompleted, string.Empty, ex);
				return false;
			}
		}

		private void BeginNodeDrag(TreeNode node, DragDropEffects dragDropType)
		{
			// DoDragDrop does not return until the drop finishes, so the caller's follow-up runs
			// after the drag.
			commandTree.DoDragDrop(node, dragDropType);
		}

		private void OnTreeItemDrag(object sender, ItemDragEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					// The dragged node is selected first, so the drag always carries the item the
					// user grabbed.
					if (!e.Item.Equals(commandTree.SelectedNode))
					{
						commandTree.SelectedNode = (TreeNode)e.Item;
					}
					this.Invoke(new TaskEditor.DragItemHandler(BeginNodeDrag), commandTree.SelectedNode, DragDropEffects.Move);
					// This shared drag form is hidden once the drag is over.
					if (NormalViewControl.frmitemDrag != null)
					{
						NormalViewControl.frmitemDrag.Visible = false;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_DraggingCommand, string.Empty, ex);
			}
		}

		private void OnTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			try
			{
				// Uses SelectedNode rather than e.Node. Only leaf nodes add a command, and only
				// when the click lies within the node's bounds, edges included, so clicks on the
				// expander or empty row space are ignored.
				if (commandTree.SelectedNode != null)
				{
					if (commandTree.SelectedNode.FirstNode == null)
					{
						if (e.X >= commandTree.SelectedNode.Bounds.X)
						{
							if (e.Y >= commandTree.SelectedNode.Bounds.Y)
							{
								if (e.X <= commandTree.SelectedNode.Bounds.X + commandTree.SelectedNode.Bounds.Width)
								{
									if (e.Y <= commandTree.SelectedNode.Bounds.Y + commandTree.SelectedNode.Bounds.Height)
									{
										AddCommandFromNode(commandTree.SelectedNode);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_AddingCommandfromMouseClickHeader, string.Empty, ex);
			}
		}

		private void AddCommandFromNode(TreeNode selectedNode)
		{
			try
			{
				if (GetTaskViewer() == null)
				{
					return;
				}
				TaskViewer taskViewer = GetTaskViewer();
				string commandId = "";
				string idElementCode = "";
				string nettCommand = AppConstants.nettCmdID_Empty;
				// Node names and tags carry a four-character prefix that Substring(4) drops; for
				// example, "xxxx42" yields "42". A name shorter than four characters throws, and
				// the exception is logged.
				if (selectedNode.Tag != null)
				{
					commandId = selectedNode.Tag.ToString().Substring(4);
					idElementCode = selectedNode.Name.Substring(4);
				}
				else
				{
					// An untagged node uses its 1-based position among its siblings as
					// nettCommand; for example, the third child gives "3". A tagged node keeps the
					// empty constant.
					nettCommand = Convert.ToString(selectedNode.Index + 1);
					// The group check ignores case. Under a group parent, both ids come from the
					// parent's name.
					if ((selectedNode.Parent != null) && selectedNode.Parent.Name.ToLower().Equals(AppConstants.commandID_Group))
					{
						idElementCode = selectedNode.Parent.Name.Substring(4);
						commandId = selectedNode.Parent.Name.Substring(4);
					}
					else
					{
						idElementCode = selectedNode.Name.Substring(4);
						// Otherwise the method climbs the ancestors until a name starts with the
						// command-code prefix, and takes the command id from that node.
						while (!selectedNode.Name.StartsWith(AppConstants.commandID_Code))
						{
							selectedNode = selectedNode.Parent;
						}
						commandId = selectedNode.Name.Substring(4);
					}
				}
				taskViewer.AddCommand(commandId, idElementCode, nettCommand);
			}
			catch (Exception ex)
			{
				Log.Write(Log.Modules.Editor, Log.LogTypes.Error, AppConstants.exception_AddingCommand, string.Empty, ex);
			}
		}
	}
}
