using System.Drawing;
using System.Windows.Forms;

namespace TA.CustomControls
{
    /// <summary>
    /// Small borderless "Loading..." window in the middle of the screen.
    /// </summary>
    public class LoadingForm : Form
    {
        public LoadingForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = false;
            ClientSize = new Size(200, 60);
            BackColor = Color.FromArgb(209, 167, 119);
            var label = new Label();
            label.Text = "Loading...";
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(Font.FontFamily, 11F, FontStyle.Bold);
            Controls.Add(label);
        }
    }
}
