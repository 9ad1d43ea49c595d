/*
 * Handles what the task editor form shows. It fills the task tree from a sorted name-to-icon
 * collection, builds the window title from the active task tab, and keeps three things in step:
 * the highlight menu item, the active tab's highlight flag and the task viewer. Most handlers
 * swallow every exception, so a failure leaves the display unchanged without notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TA.CustomControls;
using TA.EditorX.Controller;
using Automation.Common;
using System.Data.Common;
using System.Management;
using System.IO;
using System.Management.Instrumentation;
using System.Web;
using System.Media;
using System.Web.Services;
using Automation.Core.Editor.File;
namespace TA.EditorX.App
{
    public partial class TaskEditor : Form
    {
        private void LoadTaskTree()
        {
            try
            {
                //Add Tasks to Treeview
                taskTree.ShowLines = false;
                taskTree.ShowRootLines = false;
                taskTree.ShowPlusMinus = false;
                taskTree.Nodes.Clear();
                // The image list is set before nodes are added, so each node's image index points
                // into the controller's icon list.
                taskTree.ImageList = taskController.GetGlobalIconList();
    
                // Each key becomes a node's text, and each value becomes both its image and
                // selected-image index.
                Dictionary<string, int> sortedDictionary = MyXmlMap.GetNewCollection(string.Empty);
    
                foreach(var entry in sortedDictionary)
                {
                    TreeNode tnode = new TreeNode(entry.Key, entry.Value,entry.Value);
                    taskTree.Nodes.Add(tnode);
                }
    
                taskTree.Sort();
            }
            catch{}
        }
        
        private void UpdateWindowTitle()
        {
            //Set the Window's Text
            try
            {
                if (taskTabs.ActiveTasklabel != null)
                {    
                    string title=taskTabs.ActiveTasklabel.Text;
                    if (!string.IsNullOrEmpty(taskTabs.ActiveTasklabel.Task.FilePath))
                    {
                        // An asterisk in the tab label marks unsaved changes and is moved into the
                        // path just before the extension; with application path C:\App,
                        // "C:\App\Tasks\a.xml" is shown as "Tasks\a*.xml".
                        if (taskTabs.ActiveTasklabel.Text.Contains("*"))
                        {
                            title=(AppConstants.ElveRoTitle + " -" + taskTabs.ActiveTasklabel.Task.FilePath.Insert(taskTabs.ActiveTasklabel.Task.FilePath.Length - Path.GetExtension(taskTabs.ActiveTasklabel.Task.FilePath).Length, "*") + " [ " + AppConstants.ApplicationVersion + " ]").Replace(Routines.GetApplicationPath() + "\\", "");
                        }
                        else
                        {
                            title=(AppConstants.ElveRoTitle + " -" + taskTabs.ActiveTasklabel.Task.FilePath + " [ " + AppConstants.ApplicationVersion + " ]").Replace(Routines.GetApplicationPath() + "\\", "");
                        }
                    }
                    else
                    {
                        // A task with no file path is titled by its tab label, asterisk included.
                        title= AppConstants.ElveRoTitle + " - " + title + " [ " + AppConstants.ApplicationVersion + " ]";
                    }
                    this.Text = title;    
                }
            }
            catch{}
        }
        private void ResetTreeSelection(object sender,TreeViewEventArgs e)
        {
            try
            {
                // Clears the selection and puts focus back on the tree, so no node stays selected.
                taskTree.SelectedNode = null;
                taskTree.Focus();
            }
            catch { }
        }

        private void OnEditorIdle(object sender, EventArgs e)
        {

        }
        #region "Highlighting"        
        private void ApplyHighlightSetting()
        {
            try
            {
                // The active tab's stored flag is the source here and is pushed to the menu check
                // mark and the viewer.
                bool highlight = taskTabs.ActiveTasklabel.HighlightNonCBSCommands;
                highlightMenuItem.Checked = highlight;
                taskTabs.ActiveTasklabel.HighlightNonCBSCommands = highlight;
                GetTaskViewer().HighlightNonCBSCommand(highlight);
            }
            catch { }
        }
        private void SetHighlightMenuVisible(bool visible)
        {
            highlightMenuItem.Visible = visible;
            // Hiding the menu also switches highlighting off for the active tab. Unlike its
            // neighbours, this method has no try block, so a missing active tab throws to the
            // caller.
            if(visible==false)
            {
                taskTabs.ActiveTasklabel.HighlightNonCBSCommands=false;
            }
            ApplyHighlightSetting();
        }
        private void OnHighlightMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // The direction is reversed from ApplyHighlightSetting: the menu's check state is
                // the source, copied to the tab and the viewer.
                bool highlight = highlightMenuItem.CheckState == CheckState.Checked;
                taskTabs.ActiveTasklabel.HighlightNonCBSCommands = highlight;
                GetTaskViewer().HighlightNonCBSCommand(highlight);
            }
            catch { }
        }
        #endregion
        private void OnStatusRefresh(object sender,EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components container is released only on explicit disposal, not from
            // a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
