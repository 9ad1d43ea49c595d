using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// Handles a tree node chosen in a control (a double-clicked command in a category panel).
    /// </summary>
    public delegate void NodeHandler(TreeNode node);
}
