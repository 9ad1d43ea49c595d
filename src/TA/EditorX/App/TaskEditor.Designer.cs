using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TA.CustomControls;
using TA.EditorX.Controller;

namespace TA.EditorX.App
{
    [LicenseProvider(typeof(global::App.Licensing.LicenseKeyProvider))]
    public partial class TaskEditor
    {
        private IContainer components;
        private LoadingForm loadingForm;
        private BackgroundWorker loadWorker;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem newMenuItem;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem saveAllMenuItem;
        private ToolStripMenuItem editMenu;
        private ToolStripMenuItem undoMenuItem;
        private ToolStripMenuItem redoMenuItem;
        private ToolStripMenuItem copyMenuItem;
        private ToolStripMenuItem duplicateMenuItem;
        private ToolStripMenuItem deleteMenuItem;
        private ToolStripMenuItem pasteMenuItem;
        private ToolStripMenuItem highlightMenuItem;
        private ToolStripMenuItem viewMenu;
        private ToolStripMenuItem resetTabsMenuItem;
        private ToolStripMenuItem toolsMenu;
        private ToolStripMenuItem variableManagerMenuItem;
        private ToolStripMenuItem avatarMenuItem;
        private ToolStripMenuItem debugMenu;
        private ToolStripMenuItem startDebuggingMenuItem;
        private ToolStripMenuItem runTaskMenuItem;
        private ToolStripMenuItem clearBreakpointsMenuItem;
        private ToolStripMenuItem certificateMenuItem;
        private ToolStripMenuItem helpMenu;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem siteMenuItem;
        private ToolStripMenuItem documentationMenuItem;
        private ToolStripMenuItem feedbackMenuItem;
        private Panel buttonPanel;
        private AACommandButton newTaskButton;
        private AACommandButton openTaskButton;
        private AACommandButton saveButton;
        private AACommandButton runButton;
        private AACommandButton debugViewButton;
        private AACommandButton certificateButton;
        private AACommandButton menuButton;
        private LinkLabel clearBreakpointsLink;
        private LinkLabel certificateLink;
        private LinkLabel variableLink;
        private LinkLabel avatarLink;
        private LinkLabel helpLink;
        private Panel toolbarPanel;
        private Panel radioPanel;
        private Panel navigationPanel;
        private ViewModeBox viewModeBox;
        private Panel viewerPanel;
        private TreeView commandTree;
        private Panel debugPanel;
        private TreeView taskTree;
        private Panel tabsPanel;
        private TaskTabPanel taskTabs;
        private ContextMenuStrip tabContextMenu;

        private static ToolStripMenuItem MenuItem(string text, System.EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            if (click != null) item.Click += click;
            return item;
        }

        private static T Place<T>(T control, Control parent, string text, int left, int top, int width) where T : Control
        {
            control.Text = text;
            control.SetBounds(left, top, width, control is LinkLabel ? 18 : 40);
            parent.Controls.Add(control);
            return control;
        }

        private void InitializeComponent()
        {
            components = new Container();
            loadingForm = new LoadingForm();
            loadWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            loadWorker.DoWork += OnWorkerDoWork;
            loadWorker.RunWorkerCompleted += OnWorkerCompleted;

            // Task viewer and the tab strip above it.
            taskViewer = new TaskViewer { Dock = DockStyle.Fill };
            taskViewer.OnTaskUpdate += taskViewer_OnTaskUpdate;
            taskViewer.OnRunFromStep += taskViewer_OnRunFromStep;
            taskViewer.OnDebugEnabled += taskViewer_OnDebugEnabled;
            taskViewer.OnEnableDisableSnapImage += taskViewer_OnEnableDisableSnapImage;
            taskViewer.OnEnableDisableVarWatch += taskViewer_OnEnableDisableVarWatch;
            taskViewer.OnVisualizeChanged += OnVisualizeChanged;
            taskViewer.OnCommandDropped += AddCommandFromNode;
            tabsPanel = new Panel { Dock = DockStyle.Top, Height = 26 };
            taskTabs = new TaskTabPanel { Dock = DockStyle.Fill };
            taskTabs.MouseWheel += OnTabMouseWheel;
            taskTabs.ControlAdded += OnTabsChanged;
            taskTabs.ControlRemoved += OnTabsChanged;
            taskTabs.ControlAdded += (sender, e) => ((TaskTab)e.Control).OnTaskActivate += tab => ApplyHighlightSetting();
            menuButton = new AACommandButton { Size = new Size(15, 24), Text = "\u00bb" };
            menuButton.Click += OnMenuButtonClick;
            tabsPanel.Controls.Add(menuButton);
            tabsPanel.Controls.Add(taskTabs);
            tabContextMenu = new ContextMenuStrip(components);
            tabContextMenu.Opening += OnTabMenuOpening;

            // Command browser: category panels or the command tree, chosen by viewModeBox.
            toolbarPanel = new Panel { Dock = DockStyle.Left, Width = 230 };
            radioPanel = new Panel { Location = new Point(0, 0), Width = 225 };
            navigationPanel = new Panel { Location = new Point(0, 0), Size = new Size(225, 30) };
            viewModeBox = new ViewModeBox { Location = new Point(4, 4), Width = 216 };
            viewModeBox.SelectedIndexChanged += OnViewModeChanged;
            navigationPanel.Controls.Add(viewModeBox);
            categoryPanel = new FlowLayoutPanel { Location = new Point(0, 30), Width = 225, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            viewerPanel = new Panel { Location = new Point(0, 30), Width = 225 };
            commandTree = new TreeView { Location = new Point(0, 0), Width = 223, HideSelection = false };
            commandTree.ItemDrag += OnTreeItemDrag;
            commandTree.GiveFeedback += ShowDragLabel;
            // Mono raises NodeMouseClick before it selects the clicked node.
            commandTree.NodeMouseClick += (sender, e) =>
            {
                commandTree.SelectedNode = e.Node;
                OnTreeNodeMouseClick(sender, e);
            };
            viewerPanel.Controls.Add(commandTree);
            debugPanel = new Panel { Visible = false };
            navigationTree = new TreeView { Visible = false };
            foreach (var name in new[] { "NodeOptions", "NodeScripting", "NodeDebug", "NodeTools", "NodeView" })
                navigationTree.Nodes.Add(name, name.Substring(4));
            radioPanel.Controls.AddRange(new Control[] { navigationPanel, categoryPanel, viewerPanel, debugPanel, navigationTree });
            toolbarPanel.Controls.Add(radioPanel);
            taskTree = new TreeView { Dock = DockStyle.Right, Width = 170 };
            taskTree.AfterSelect += ResetTreeSelection;

            // Tool buttons and links.
            buttonPanel = new Panel { Dock = DockStyle.Top, Height = 64 };
            newTaskButton = Place(new AACommandButton(), buttonPanel, "New", 4, 2, 50);
            newTaskButton.Click += OpenPrimaryPage;
            openTaskButton = Place(new AACommandButton(), buttonPanel, "Open", 56, 2, 50);
            openTaskButton.Click += OnOpenTaskClick;
            saveButton = Place(new AACommandButton(), buttonPanel, "Save", 108, 2, 50);
            saveButton.Click += SaveCurrentTask;
            runButton = Place(new AACommandButton(), buttonPanel, "Run", 160, 2, 50);
            runButton.Click += OnRunClick;
            debugViewButton = Place(new AACommandButton(), buttonPanel, "Debug View", 212, 2, 70);
            debugViewButton.Click += OnDebugViewClick;
            debugButton = Place(new AACommandButton(), buttonPanel, "Debug", 284, 2, 50);
            debugButton.Click += OnDebugPlayClick;
            stepButton = Place(new AACommandButton(), buttonPanel, "Step", 336, 2, 50);
            stepButton.Click += OnStepButtonClick;
            continueButton = Place(new AACommandButton(), buttonPanel, "Continue", 388, 2, 60);
            continueButton.Click += OnContinueClick;
            stopButton = Place(new AACommandButton(), buttonPanel, "Stop", 450, 2, 50);
            stopButton.Click += OnStopClick;
            certificateButton = Place(new AACommandButton(), buttonPanel, "Certificate", 502, 2, 70);
            debugViewLink = Place(new LinkLabel(), buttonPanel, "Show Command Description", 4, 44, 160);
            debugViewLink.LinkClicked += (sender, e) => OnDebugViewClick(sender, e);
            debugLink = Place(new LinkLabel(), buttonPanel, "Debug", 166, 44, 45);
            debugLink.LinkClicked += (sender, e) => OnDebugPlayClick(sender, e);
            stepLink = Place(new LinkLabel(), buttonPanel, "Step", 213, 44, 35);
            stepLink.LinkClicked += (sender, e) => OnStepClick(sender, e);
            continueLink = Place(new LinkLabel(), buttonPanel, "Continue", 250, 44, 55);
            continueLink.LinkClicked += (sender, e) => OnContinueClick(sender, e);
            stopLink = Place(new LinkLabel(), buttonPanel, "Stop", 307, 44, 35);
            stopLink.LinkClicked += (sender, e) => OnStopClick(sender, e);
            clearBreakpointsLink = Place(new LinkLabel(), buttonPanel, "Clear Breakpoints", 344, 44, 100);
            clearBreakpointsLink.LinkClicked += (sender, e) => ClearBreakPoints();
            certificateLink = Place(new LinkLabel(), buttonPanel, "Certificate", 446, 44, 65);
            variableLink = Place(new LinkLabel(), buttonPanel, "Variables", 574, 8, 60);
            variableLink.LinkClicked += OnVariableLinkClick;
            avatarLink = Place(new LinkLabel(), buttonPanel, "Avatars", 574, 26, 60);
            avatarLink.LinkClicked += OnAvatarLinkClick;
            helpLink = Place(new LinkLabel(), buttonPanel, "Help", 574, 44, 60);
            helpLink.LinkClicked += OnHelpLinkClick;
            debugHintLabel = Place(new AALabel(), buttonPanel, "Step through the task or run it to the next breakpoint.", 636, 44, 320);

            // Menus.
            fileMenu = new ToolStripMenuItem("&File");
            newMenuItem = MenuItem("&New Task", OpenSecondaryPage);
            openMenuItem = MenuItem("&Open...", OnOpenTaskClick);
            saveMenuItem = MenuItem("&Save", SaveCurrentTask);
            saveAllMenuItem = MenuItem("Save &All", (sender, e) => ReviewUnsavedTabs());
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] { newMenuItem, openMenuItem, saveMenuItem, saveAllMenuItem });
            editMenu = new ToolStripMenuItem("&Edit");
            undoMenuItem = MenuItem("&Undo", OnUndoClicked);
            redoMenuItem = MenuItem("&Redo", OnRedoClicked);
            copyMenuItem = MenuItem("&Copy", (sender, e) => taskViewer.Copy());
            duplicateMenuItem = MenuItem("D&uplicate", (sender, e) => taskViewer.Duplicate());
            deleteMenuItem = MenuItem("&Delete", (sender, e) => taskViewer.Delete());
            pasteMenuItem = MenuItem("&Paste", (sender, e) => taskViewer.Paste());
            highlightMenuItem = MenuItem("&Highlight Non-CBS Commands", OnHighlightMenuItemClick);
            highlightMenuItem.CheckOnClick = true;
            editMenu.DropDownItems.AddRange(new ToolStripItem[] { undoMenuItem, redoMenuItem, copyMenuItem, duplicateMenuItem, deleteMenuItem, pasteMenuItem, highlightMenuItem });
            viewMenu = new ToolStripMenuItem("&View");
            debugViewMenuItem = MenuItem("Show Command Browser", OnDebugViewClick);
            watchMenuItem = MenuItem(Automation.Common.AppConstants.ShowNotificationVar, OnWatchToggleClick);
            resetTabsMenuItem = MenuItem("Reset Tab Positions", OnActiveTabRefresh);
            viewMenu.DropDownItems.AddRange(new ToolStripItem[] { debugViewMenuItem, watchMenuItem, resetTabsMenuItem });
            toolsMenu = new ToolStripMenuItem("&Tools");
            toolsMenu.DropDownOpening += UpdateToolsMenu;
            variableManagerMenuItem = MenuItem("&Variable Manager", OnVariableMenuClick);
            avatarMenuItem = MenuItem("&Avatar Manager", OnAvatarMenuClick);
            toolsMenu.DropDownItems.AddRange(new ToolStripItem[] { variableManagerMenuItem, avatarMenuItem });
            debugMenu = new ToolStripMenuItem("&Debug");
            debugMenu.DropDownOpening += UpdateDebugMenu;
            runTaskMenuItem = MenuItem("&Run Task", OnRunClick);
            startDebuggingMenuItem = MenuItem("Start &Debugging", OnDebugPlayClick);
            continueMenuItem = MenuItem("&Continue", OnContinueClick);
            stepMenuItem = MenuItem("&Step", OnStepClick);
            stepIntoMenuItem = MenuItem("Step &Into", OnStepClick);
            runFromStepMenuItem = MenuItem("Run &from Selected Step", OnRunFromStepClick);
            stopDebugMenuItem = MenuItem("S&top", OnStopClick);
            clearBreakpointsMenuItem = MenuItem("Clear &Breakpoints", (sender, e) => ClearBreakPoints());
            certificateMenuItem = MenuItem("C&ertificate", null);
            debugMenu.DropDownItems.AddRange(new ToolStripItem[] { runTaskMenuItem, startDebuggingMenuItem, continueMenuItem, stepMenuItem, stepIntoMenuItem, runFromStepMenuItem, stopDebugMenuItem, clearBreakpointsMenuItem, certificateMenuItem });
            helpMenu = new ToolStripMenuItem("&Help");
            helpMenuItem = MenuItem("&Help", OnHelpClick);
            helpMenuItem.ShortcutKeys = Keys.F1;
            siteMenuItem = MenuItem("Product &Site", OpenProductSite);
            documentationMenuItem = MenuItem("&Documentation", OpenDocumentation);
            feedbackMenuItem = MenuItem("&Feedback", OpenProductSite);
            helpMenu.DropDownItems.AddRange(new ToolStripItem[] { helpMenuItem, siteMenuItem, documentationMenuItem, feedbackMenuItem });
            mainMenu = new MenuStrip();
            mainMenu.Items.AddRange(new ToolStripItem[] { fileMenu, editMenu, viewMenu, toolsMenu, debugMenu, helpMenu });

            // The form; docked controls are added from the centre outwards.
            SuspendLayout();
            ClientSize = new Size(1100, 700);
            MinimumSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            AllowDrop = true;
            Text = Automation.Common.AppConstants.ElveRoTitle;
            MainMenuStrip = mainMenu;
            Controls.Add(taskViewer);
            Controls.Add(tabsPanel);
            Controls.Add(taskTree);
            Controls.Add(toolbarPanel);
            Controls.Add(buttonPanel);
            Controls.Add(mainMenu);
            Load += OnFormLoad;
            Shown += OnStatusRefresh;
            FormClosing += OnFormClosing;
            Resize += OnFormResize;
            KeyDown += OnKeyDown;
            DragEnter += TaskEditor_DragEnter;
            HelpRequested += OnContextHelpClick;
            Application.Idle += OnEditorIdle;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
