using System.Drawing;
using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// One collapsible panel of the command browser: a header with the category name (a click
    /// collapses or expands it) above the category's tree.
    /// </summary>
    public class CatagoryViewControl : UserControl
    {
        private const int HeaderHeight = 23;
        private readonly Label header;
        private TreeView tree;
        private string categoryName = string.Empty;
        private int length;
        private bool collapsed;

        /// <summary>
        /// Raised with the node that was double-clicked in the tree.
        /// </summary>
        public event NodeHandler OnDoubleClickCatagoryView;

        public CatagoryViewControl()
        {
            header = new Label();
            header.Dock = DockStyle.Top;
            header.Height = HeaderHeight;
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.BackColor = Color.FromArgb(209, 167, 119);
            header.Font = new Font(Font, FontStyle.Bold);
            header.Cursor = Cursors.Hand;
            header.Click += OnHeaderClick;
            Controls.Add(header);
            UpdateHeader();
        }

        /// <summary>
        /// Name shown in the header.
        /// </summary>
        public string CategoryName
        {
            get { return categoryName; }
            set
            {
                categoryName = value;
                UpdateHeader();
            }
        }

        /// <summary>
        /// Height of the tree area; while expanded the control is the header plus this.
        /// </summary>
        public int SetLength
        {
            get { return length; }
            set
            {
                length = value;
                UpdateHeight();
            }
        }

        /// <summary>
        /// Puts the category's tree below the header.
        /// </summary>
        public void AddCategory(TreeView tree)
        {
            this.tree = tree;
            tree.BorderStyle = BorderStyle.None;
            tree.ShowLines = false;
            tree.ShowPlusMinus = false;
            tree.ShowRootLines = false;
            tree.ItemHeight = 16;
            // The panel is sized to its rows; the command browser around it scrolls.
            tree.Scrollable = false;
            tree.Dock = DockStyle.Fill;
            tree.NodeMouseDoubleClick += OnTreeNodeDoubleClick;
            Controls.Add(tree);
            // Docking runs from the last control to the first, so the filling tree goes first in
            // the collection to be placed after the header.
            tree.BringToFront();
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                Width = Parent.ClientSize.Width - Margin.Horizontal - SystemInformation.VerticalScrollBarWidth;
            }
        }

        private void OnHeaderClick(object sender, System.EventArgs e)
        {
            collapsed = !collapsed;
            UpdateHeader();
            UpdateHeight();
        }

        private void OnTreeNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (OnDoubleClickCatagoryView != null)
            {
                OnDoubleClickCatagoryView(e.Node);
            }
        }

        private void UpdateHeader()
        {
            header.Text = (collapsed ? "+ " : "- ") + categoryName;
        }

        private void UpdateHeight()
        {
            Height = collapsed ? HeaderHeight : HeaderHeight + length;
        }
    }
}
