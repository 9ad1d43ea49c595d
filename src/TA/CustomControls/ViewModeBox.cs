using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// Chooses how the command browser shows the commands: category panels or the command tree.
    /// It fills its own two items and starts on the categories.
    /// </summary>
    public class ViewModeBox : ComboBox
    {
        private readonly object categoriesSelector = "Categories";
        private readonly object taskTreeTabSelector = "Command Tree";

        public ViewModeBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Items.Add(categoriesSelector);
            Items.Add(taskTreeTabSelector);
            SelectedIndex = 0;
        }

        /// <summary>
        /// The item that selects the command tree.
        /// </summary>
        public object TaskTreeTabSelector
        {
            get { return taskTreeTabSelector; }
        }

        /// <summary>
        /// The selected item itself, to be compared with TaskTreeTabSelector.
        /// </summary>
        public new object SelectedValue
        {
            get { return SelectedItem; }
        }
    }
}
