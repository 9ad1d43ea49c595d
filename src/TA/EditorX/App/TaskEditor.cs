#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Automation.Common;
using Automation.Common.Configuration;
using TA.CustomControls;
using TA.EditorX.Controller;

#endregion

namespace TA.EditorX.App
{
    public partial class TaskEditor : Form
    {
        #region Variable Declaration

        private TaskController taskController;
        private int pageIndex;
        private bool isClientConnected;
        private bool _showingDebugView;
        private bool _showingStandardView;
        private bool varWatchOn;
        private ToolStripMenuItem debugViewMenuItem;
        private ToolStripMenuItem continueMenuItem;
        private ToolStripMenuItem stepMenuItem;
        private ToolStripMenuItem stepIntoMenuItem;
        private ToolStripMenuItem runFromStepMenuItem;
        private ToolStripMenuItem stopDebugMenuItem;
        private LinkLabel debugViewLink;
        private LinkLabel stopLink;
        private LinkLabel continueLink;
        private LinkLabel stepLink;
        private LinkLabel debugLink;
        private AACommandButton debugButton;
        private AACommandButton stepButton;
        private AACommandButton continueButton;
        private AACommandButton stopButton;
        private AALabel debugHintLabel;
        private FlowLayoutPanel categoryPanel;
        private TreeView navigationTree;
        private TaskViewer taskViewer;
        private ToolStripMenuItem watchMenuItem;

        #endregion

        #region Methods

        /// <summary>
        /// Clears the option, scripting, view and tool branches of the navigation tree and rebuilds
        /// the fixed debug and tool entries. It then reorders the nodes inside each category panel,
        /// resizes each panel to fit its rows and reloads the task tree. Any exception is logged
        /// and swallowed, and LoadTaskTree is then skipped.
        /// </summary>
        private void ResetNavigationTree()
        {
            #region Options

            try
            {
                var node = navigationTree.Nodes["NodeOptions"];
                if (node != null)
                {
                    var nds = node.Nodes["NodesOptionsMainApplicationOptions"];
                    if (nds != null)
                    {
                        // Children are removed from last to first so the remaining indices stay
                        // valid while the collection shrinks.
                        for (var index = nds.Nodes.Count - 1; index >= 0; index--)
                            nds.Nodes[index].Remove();
                    }
                    var nodeOptionsMainAllOptions = node.Nodes["NodeOptionsMainAllOptions"];
                    if (nodeOptionsMainAllOptions != null)
                    {
                        for (var index = nodeOptionsMainAllOptions.Nodes.Count - 1; index >= 0; index--)
                            nodeOptionsMainAllOptions.Nodes[index].Remove();
                    }
                }
                node.EnsureVisible();

                if (navigationTree.Nodes["NodeCommands"] != null)
                    navigationTree.Nodes["NodeCommands"].Remove();
                if (navigationTree.Nodes["NodeConditionals"] != null)
                    navigationTree.Nodes["NodeConditionals"].Remove();
                if (navigationTree.Nodes["NodeFileSystem"] != null)
                    navigationTree.Nodes["NodeFileSystem"].Remove();
                if (navigationTree.Nodes["NodeLoops"] != null)
                    navigationTree.Nodes["NodeLoops"].Remove();
                if (navigationTree.Nodes["NodeLists"] != null)
                    navigationTree.Nodes["NodeLists"].Remove();
                if (navigationTree.Nodes["NodeDataTables"] != null)
                    navigationTree.Nodes["NodeDataTables"].Remove();
                var nodeScripting = navigationTree.Nodes["NodeScripting"];
                if (nodeScripting != null)
                {
                    var nodes = nodeScripting.Nodes["NodeScriptingAllTasks"];
                    if (nodes != null)
                    {
                        for (var index = nodes.Nodes.Count - 1; index >= 0; index--)
                            nodes.Nodes[index].Remove();
                    }
                    var nodeScriptingMyTasks = nodeScripting.Nodes["NodeScriptingMyTasks"];
                    if (nodeScriptingMyTasks != null)
                    {
                        for (var index = nodeScriptingMyTasks.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingMyTasks.Nodes[index].Remove();
                    }
                    var nodeScriptingArchive = nodeScripting.Nodes["NodeScriptingArchive"];
                    if (nodeScriptingArchive != null)
                    {
                        for (var index = nodeScriptingArchive.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingArchive.Nodes[index].Remove();
                    }
                    var nodeScriptingRevisionHistory = nodeScripting.Nodes["NodeScriptingRevisionHistory"];
                    if (nodeScriptingRevisionHistory != null)
                    {
                        for (var index = nodeScriptingRevisionHistory.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingRevisionHistory.Nodes[index].Remove();
                    }
                }
                nodeScripting.EnsureVisible();

                var nodeDebug = navigationTree.Nodes["NodeDebug"];
                if (nodeDebug != null)
                {
                    // Empties the debug branch back to front before the fixed entries are added
                    // again. Calling this method twice therefore leaves one set of entries, not
                    // two.
                    for (var index = nodeDebug.Nodes.Count - 1; index >= 0; index--)
                        nodeDebug.Nodes.RemoveAt(index);
                    // The first argument is the node key that later lookups by name use, and 53 is
                    // the image index shared by every entry.
                    nodeDebug.Nodes.Add("MenuDebugBypassCommand", "Bypass Command", 53);
                    nodeDebug.Nodes.Add("MenuDebugByPassAllBreakPoints", "Bypass All Break Points", 53);
                    nodeDebug.Nodes.Add("MenuDebugClearAllBreakPoints", "Clear All Break Points", 53);
                    nodeDebug.Nodes.Add("MenuDebugCommandCompleterCleanSlate", "Command Complete (Clean Slate)", 53);
                    nodeDebug.Nodes.Add("MenuDebugCommandCompleterIncrementalCompile", "Command Complete (Incremental Compile)", 53);
                    nodeDebug.Nodes.Add("MenuDebugSetNextStatement", "Set Next Statement", 53);
                    nodeDebug.Nodes.Add("MenuDebugRun", "Run", 53);
                    nodeDebug.Nodes.Add("MenuDebugRunToNextStep", "Run To Next Step", 53);
                    var nodeScriptingItem1 = nodeScripting.Nodes["NodeScriptingItem1"];
                    if (nodeScriptingItem1 != null)
                    {
                        for (var index = nodeScriptingItem1.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingItem1.Nodes[index].Remove();
                    }
                    var nodeScriptingItem2 = nodeScripting.Nodes["NodeScriptingItem2"];
                    if (nodeScriptingItem2 != null)
                    {
                        for (var index = nodeScriptingItem2.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingItem2.Nodes[index].Remove();
                    }
                    var nodeScriptingItem3 = nodeScripting.Nodes["NodeScriptingItem3"];
                    if (nodeScriptingItem3 != null)
                    {
                        for (var index = nodeScriptingItem3.Nodes.Count - 1; index >= 0; index--)
                            nodeScriptingItem3.Nodes[index].Remove();
                    }
                }
                nodeScripting.EnsureVisible();

                var nodeTools = navigationTree.Nodes["NodeTools"];
                if (nodeTools != null)
                {
                    for (var index = nodeTools.Nodes.Count - 1; index >= 0; index--)
                        nodeTools.Nodes.RemoveAt(index);
                    nodeTools.Nodes.Add("MenuToolsAnalyzerConsole", "Analyzer Console", 53);
                    nodeTools.Nodes.Add("MenuToolsAnalyzeCurrentTasks", "Analyze Current Task", 53);
                    nodeTools.Nodes.Add("MenuToolsConvertActionHTMLToXML", "Convert Action HTML to Action XML", 53);
                }
                nodeTools.EnsureVisible();

                var nodeView = navigationTree.Nodes["NodeView"];
                if (nodeView != null)
                {
                    var nodeViewItem1 = nodeView.Nodes["NodeViewItem1"];
                    if (nodeViewItem1 != null)
                    {
                        for (var index = nodeViewItem1.Nodes.Count - 1; index >= 0; index--)
                            nodeViewItem1.Nodes[index].Remove();
                    }
                    var nodeViewItem2 = nodeView.Nodes["NodeViewItem2"];
                    if (nodeViewItem2 != null)
                    {
                        for (var index = nodeViewItem2.Nodes.Count - 1; index >= 0; index--)
                            nodeViewItem2.Nodes[index].Remove();
                    }
                    var nodeViewItem3 = nodeView.Nodes["NodeViewItem3"];
                    if (nodeViewItem3 != null)
                    {
                        for (var index = nodeViewItem3.Nodes.Count - 1; index >= 0; index--)
                            nodeViewItem3.Nodes[index].Remove();
                    }
                    var nodeViewItem4 = nodeView.Nodes["NodeViewItem4"];
                    if (nodeViewItem4 != null)
                    {
                        for (var index = nodeViewItem4.Nodes.Count - 1; index >= 0; index--)
                            nodeViewItem4.Nodes[index].Remove();
                    }
                    if (nodeView.Nodes["NodeViewExtra"] != null)
                        nodeView.Nodes["NodeViewExtra"].Remove();
                }
                nodeView.EnsureVisible();

                TreeNode optionsNode = null;
                foreach (Control res in categoryPanel.Controls)
                {
                    if (typeof (CatagoryViewControl) == res.GetType())
                    {
                        foreach (Control result in res.Controls)
                        {
                            var controlViewPanel = (CatagoryViewControl) res;
                            if (typeof (TreeView) == result.GetType())
                            {
                                var treeView = (TreeView) result;
                                if (controlViewPanel.CategoryName == "All Options")
                                {
                                    foreach (TreeNode childNode in treeView.Nodes)
                                    {
                                        if (childNode.Text == "All Options")
                                            treeView.Nodes.Remove(childNode);

                                        if (childNode.Text == "Options")
                                        {
                                            // The node is cloned before removal so a copy survives
                                            // to be inserted into the Settings panel. This only
                                            // works when the "All Options" panel comes before
                                            // "Settings" in categoryPanel, because optionsNode is
                                            // still null until then.
                                            optionsNode = (TreeNode) childNode.Clone();
                                            treeView.Nodes.Remove(childNode);
                                        }
                                    }
                                }
                                if (controlViewPanel.CategoryName == "Settings" && optionsNode != null)
                                    treeView.Nodes.Insert(3, optionsNode);
                                if (controlViewPanel.CategoryName.Equals("Debug"))
                                {
                                    foreach (TreeNode childNode in treeView.Nodes)
                                    {
                                        if (childNode.Text == "Debug")
                                        {
                                            // A clone is removed and re-added so the Debug node
                                            // ends up last. The break stops the loop right after
                                            // the collection changes.
                                            var debugNode = (TreeNode) childNode.Clone();
                                            treeView.Nodes.Remove(childNode);
                                            treeView.Nodes.Add(debugNode);
                                            break;
                                        }
                                    }
                                }
                                if (controlViewPanel.CategoryName.Equals("PlayBack"))
                                {
                                    foreach (TreeNode childNode in treeView.Nodes)
                                    {
                                        if (childNode.Text == "PlayBack")
                                        {
                                            var tNode = (TreeNode) childNode.Clone();
                                            treeView.Nodes.Remove(childNode);
                                            // PlayBack is moved to the second position, directly
                                            // after the first node.
                                            treeView.Nodes.Insert(1, tNode);
                                            break;
                                        }
                                    }
                                }
                                if (controlViewPanel.CategoryName.Equals("Tools"))
                                {
                                    foreach (TreeNode childNode in treeView.Nodes)
                                    {
                                        if (childNode.Text == "Tools")
                                        {
                                            var resTNode = (TreeNode) childNode.Clone();
                                            treeView.Nodes.Remove(childNode);
                                            treeView.Nodes.Insert(1, resTNode);
                                            break;
                                        }
                                    }
                                }

                                // Each row takes 16 pixels plus 8 of padding. For example, 5 nodes
                                // give 5 * 16 + 8 = 88.
                                controlViewPanel.SetLength = treeView.Nodes.Count * 16 + 8;

                                treeView.Refresh();
                            }
                        }
                    }
                }

                // Reached only when every step above succeeded.
                LoadTaskTree();
            }
            catch (Exception e)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error,
                    "Unable to beautify _catagoryView", string.Empty, e);
            }

            #endregion
        }

        /// <summary>
        /// Builds one CatagoryViewControl per category loaded by the task controller and adds it to
        /// categoryPanel. A failure on any category is logged and stops the remaining ones from
        /// being added.
        /// </summary>
        private void LoadCategories()
        {
            #region Debug

            try
            {
                var windowCatagories = new TreeView();
                taskController.LoadCatagoryView(windowCatagories);

                #region Catagory Views

                foreach (TreeNode catagoryTreeNode in windowCatagories.Nodes)
                {
                    // Categories without children get no panel at all.
                    if (catagoryTreeNode.Nodes.Count <= 0) continue;
                    var mainWindowTreeView = new TreeView();
                    var mainCatgoryViewControl = new CatagoryViewControl();
                    mainCatgoryViewControl.CategoryName = catagoryTreeNode.Text;
                    mainCatgoryViewControl.Height = 23;
                    // Length starts at 4, grows by 16 per row and loses 6 at the end. A
                    // "control_flow" category with 3 children gives 4 + 16 + 3 * 16 - 6 = 62.
                    mainCatgoryViewControl.SetLength = 4;
                    // The match is a lowercase substring test, so a name containing both
                    // "control_flow" and "file" gets both the Start and the New entries, with
                    // Start first.
                    if (catagoryTreeNode.Name.ToLower().Contains("control_flow"))
                    {
                        var node = new TreeNode();
                        node.Text = "Start Task";
                        node.ImageIndex = 29;
                        node.Name = "Start";
                        // Tag holds the string "false", not a bool.
                        node.Tag = "false";
                        mainWindowTreeView.Nodes.Add(node);
                        mainCatgoryViewControl.SetLength += 16;
                    }
                    if (catagoryTreeNode.Name.ToLower().Contains("file"))
                    {
                        var aNode = new TreeNode();
                        aNode.Text = "New Task";
                        aNode.ImageIndex = 30;
                        aNode.Name = "New";
                        aNode.Tag = "false";
                        mainWindowTreeView.Nodes.Add(aNode);
                        mainCatgoryViewControl.SetLength += 16;
                    }

                    foreach (TreeNode categoryNode in catagoryTreeNode.Nodes)
                    {
                        var resultTreeNode = new TreeNode();
                        // "User Command" is shown as "Commands", and every other text is copied as
                        // it is.
                        if (categoryNode.Text == "User Command")
                            resultTreeNode.Text = "Commands";
                        else
                            resultTreeNode.Text = categoryNode.Text;

                        resultTreeNode.ImageIndex = categoryNode.ImageIndex;
                        // When the source node has a Tag, its Name and Tag are copied. When it has
                        // none, the first child's Name becomes the Name and the source's own Name
                        // goes into Tag, so a tag-less node is read through its first child.
                        if (categoryNode.Tag != null)
                        {
                            resultTreeNode.Name = categoryNode.Name;
                            resultTreeNode.Tag = categoryNode.Tag;
                        }
                        else
                        {
                            resultTreeNode.Name = categoryNode.FirstNode.Name;
                            resultTreeNode.Tag = categoryNode.Name;
                        }

                        mainWindowTreeView.Nodes.Add(resultTreeNode);
                        mainCatgoryViewControl.SetLength += 16;
                    }

                    mainCatgoryViewControl.SetLength -= 6;

                    // The source ImageList is shared so the copied ImageIndex values point at the
                    // same images.
                    mainWindowTreeView.ImageList = windowCatagories.ImageList;
                    mainCatgoryViewControl.AddCategory(mainWindowTreeView);
                    // Double-clicking a row in any category panel adds a command through
                    // AddCommandFromNode.
                    mainCatgoryViewControl.OnDoubleClickCatagoryView += AddCommandFromNode;
                    categoryPanel.Controls.Add(mainCatgoryViewControl);
                }

                #endregion
            }
            catch (Exception e)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error,
                    "Unable to populate CatagoryView", string.Empty, e);
            }

            #endregion
        }

        /// <summary>
        /// Brings forward the first MDI child whose first control is the TaskViewer with the given
        /// Id. If that control is not a TaskViewer, the cast throws, the error is logged and the
        /// search ends.
        /// </summary>
        private void ActivateTaskViewer(int taskId)
        {
            #region Debug

            try
            {
                foreach (var form in MdiChildren)
                {
                    if (form.Controls.Count <= 0) continue;
                    var editor = (TaskViewer) form.Controls[0];
                    if (editor == null || editor.Id != taskId) continue;
                    ActivateMdiChild(form);
                    break;
                }
            }
            catch (Exception Ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error,
                    "Unable to Switch Task To TaskViewer", string.Empty, Ex);
            }

            #endregion
        }

        /// <summary>
        /// Only the exact, case-sensitive value "Express" disables the feature. A missing value
        /// reads as an empty string and stays enabled, while a read failure disables it.
        /// </summary>
        private bool IsFeatureEnabled()
        {
            #region Debug

            var success = true;

            try
            {
                if (ProductConfiguration.GetValue(ProductComponents.Configurator, "Preferences", "License Type",
                    string.Empty).Equals("Express"))
                    success = false;
            }
            catch (Exception exception)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to Read License Type",
                    string.Empty, exception);
                success = false;
            }

            return success;

            #endregion
        }

        /// <summary>
        /// Switches the debug view on or off and sets every debug control to match. While a client
        /// is connected, leaving the debug view is refused, but entering it is still allowed.
        /// </summary>
        private void ToggleDebugMode()
        {
            #region Debug

            try
            {
                if (isClientConnected && _showingDebugView)
                {
                    MessageBox.Show("Debug mode cannot be switched while connected.", AppConstants.ElveRoTitle);
                    return;
                }

                // The standard-view flag flips on every accepted call, separately from the debug
                // flag. It is later passed to EnableDisableBreakPoints.
                if (!_showingStandardView)
                    _showingStandardView = true;
                else
                    _showingStandardView = false;

                if (!_showingDebugView)
                {
                    _showingDebugView = true;
                    watchMenuItem.Visible = true;

                    // varWatchOn is only updated at the end when a TaskViewer exists, so this
                    // label reflects the state left by an earlier toggle.
                    if (varWatchOn)
                    {
                        watchMenuItem.Text = "Hide Result";
                    }
                    else
                    {
                        watchMenuItem.Text = "Show Result";
                    }

                    debugViewLink.Text = "Hide Command Description";
                    debugViewMenuItem.Text = "Hide Command Browser";
                }
                else
                {
                    // Snap points are cleared before the flag turns off, while the current task is
                    // still in debug view.
                    ClearSnapPoints(taskViewer.Task);

                    _showingDebugView = false;

                    watchMenuItem.Visible = false;

                    debugViewLink.Text = "Show Command Description";
                    debugViewMenuItem.Text = "Show Command Browser";
                }

                debugLink.Visible = _showingDebugView;
                debugButton.Visible = _showingDebugView;

                stepLink.Visible = _showingDebugView;
                stepButton.Visible = _showingDebugView;

                // These two stay visible in debug view but can only be used while a client is
                // connected.
                stepLink.Enabled = isClientConnected;
                stepButton.Enabled = isClientConnected;

                continueLink.Visible = _showingDebugView;
                continueButton.Visible = _showingDebugView;

                stopLink.Visible = _showingDebugView;
                stopButton.Visible = _showingDebugView;
                debugHintLabel.Visible = _showingDebugView;

                continueMenuItem.Enabled = _showingDebugView;
                stepMenuItem.Enabled = _showingDebugView;
                stepIntoMenuItem.Enabled = _showingDebugView;
                runFromStepMenuItem.Enabled = _showingDebugView;
                stopDebugMenuItem.Enabled = _showingDebugView;

                // The editor calls are made only when a TaskViewer is found. Without one, only
                // this form's controls change.
                var editor = GetTaskViewer();
                if (editor != null)
                {
                    editor.EnableDisableNormalView(isClientConnected);
                    editor.EnableDisableDebug(_showingDebugView);
                    watchMenuItem.Visible = _showingDebugView;
                    varWatchOn = _showingDebugView;
                    editor.EnableDisableBreakPoints(_showingStandardView);
                    editor.RefreshList();
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to Swith UI Mode", string.Empty, ex);
            }

            #endregion
        }

        #endregion

        #region Events

        private void OpenPrimaryPage(object sender, EventArgs e)
        {
            #region Debug

            try
            {
                // The page key carries the current index, for example pageIndex 2 gives
                // "MenuOptionsPlayback = 2".
                OpenTaskTab("MenuOptionsPlayback = " + pageIndex, true, "");
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to Switch to Playback",
                    string.Empty, ex);
            }

            #endregion
        }

        private void OpenSecondaryPage(object sender, EventArgs e)
        {
            #region Debug

            try
            {
                OpenTaskTab("MenuOptionsAllOptions = " + pageIndex, true, "");
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to Switch to Task", string.Empty, ex);
            }

            #endregion
        }

        #endregion
    }
}
