using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// Plain label of the editor, used for hints.
    /// </summary>
    public class AALabel : Label
    {
    }
}
