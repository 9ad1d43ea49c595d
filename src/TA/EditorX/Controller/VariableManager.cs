using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Automation.Common;
using Automation.Common.Objects;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// Lists the task variables: a watch check box, the name, the initial value and the value the player
    /// last reported. Add, Change and Remove edit the variables.
    /// </summary>
    public class VariableManager : UserControl
    {
        private readonly ListView list = new ListView();
        private SerializableDictionary<string, string> variables;

        public VariableManager()
        {
            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.CheckBoxes = true;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.MultiSelect = false;
            list.Columns.Add("Variable", 140);
            list.Columns.Add("Initial value", 140);
            list.Columns.Add("Value", 220);
            list.DoubleClick += NameValueDialog.Handler("Unable to change the variable", Change);
            var tools = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
            tools.Items.Add("Add", null, NameValueDialog.Handler("Unable to add the variable", () => Edit(null)));
            tools.Items.Add("Change", null, NameValueDialog.Handler("Unable to change the variable", Change));
            tools.Items.Add("Remove", null, NameValueDialog.Handler("Unable to remove the variable", Remove));
            Controls.Add(list);
            Controls.Add(tools);
        }

        /// <summary>Raised after the user added, changed or removed a variable.</summary>
        internal event EventHandler Changed;

        internal SerializableDictionary<string, string> Variables
        {
            get { return variables; }
            set
            {
                variables = value;
                Fill();
            }
        }

        internal bool WatchEnabled
        {
            get { return list.CheckBoxes; }
            set { list.CheckBoxes = value; }
        }

        internal string[] WatchedNames
        {
            get { return WatchEnabled ? list.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => i.Text).ToArray() : new string[0]; }
        }

        internal void ShowValues(SerializableDictionary<string, string> values)
        {
            foreach (ListViewItem item in list.Items)
            {
                string value;
                if (values != null && values.TryGetValue(item.Text, out value)) item.SubItems[2].Text = value;
            }
        }

        private void Fill()
        {
            var watched = new HashSet<string>(WatchedNames);
            list.Items.Clear();
            if (variables == null) return;
            foreach (var pair in variables)
                list.Items.Add(new ListViewItem(new[] { pair.Key, pair.Value, string.Empty }) { Checked = watched.Contains(pair.Key) });
        }

        private void Change()
        {
            if (list.SelectedItems.Count > 0) Edit(list.SelectedItems[0].Text);
        }

        private void Edit(string name)
        {
            if (variables == null) return;
            var row = new KeyValuePair<string, string>(name ?? string.Empty, name == null ? string.Empty : variables[name]);
            var rows = NameValueDialog.Show(this, name == null ? "Add variable" : "Change variable", new[] { row }, true);
            if (rows == null || rows[0].Key.Trim().Length == 0) return;
            if (name != null) variables.Remove(name);
            variables[rows[0].Key.Trim()] = rows[0].Value;
            Fill();
            RaiseChanged();
        }

        private void Remove()
        {
            if (variables == null || list.SelectedItems.Count == 0) return;
            variables.Remove(list.SelectedItems[0].Text);
            Fill();
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    /// <summary>A small dialog editing name/value rows in a grid.</summary>
    internal static class NameValueDialog
    {
        /// <summary>Shows the rows; returns them as edited, or null when cancelled.</summary>
        internal static List<KeyValuePair<string, string>> Show(IWin32Window owner, string title,
            IEnumerable<KeyValuePair<string, string>> rows, bool namesEditable)
        {
            using (var form = new Form())
            {
                form.Text = title;
                form.Size = new Size(440, 300);
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
                grid.RowHeadersVisible = false;
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                grid.Columns.Add("Name", "Name");
                grid.Columns.Add("Value", "Value");
                grid.Columns[0].ReadOnly = !namesEditable;
                foreach (var row in rows) grid.Rows.Add(row.Key, row.Value);
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(grid);
                form.Controls.Add(buttons);
                if (form.ShowDialog(owner) != DialogResult.OK) return null;
                grid.EndEdit();
                return grid.Rows.Cast<DataGridViewRow>().Select(r => new KeyValuePair<string, string>(
                    Convert.ToString(r.Cells[0].Value), Convert.ToString(r.Cells[1].Value))).ToList();
            }
        }

        /// <summary>A UI handler running the action and logging what failed.</summary>
        internal static EventHandler Handler(string whatFailed, Action action)
        {
            return (sender, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Modules.Editor, Log.LogTypes.Error, whatFailed, string.Empty, ex);
                }
            };
        }
    }
}
