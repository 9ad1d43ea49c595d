using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Automation.Common;
using Automation.Core.TaskModel;
using Automation.Core.TaskModel.CommandModel;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// The command catalogue (Commands.xml beside the program) and the dialogs around a task.
    /// Catalogue nodes are named cat_&lt;category&gt;, cmd_&lt;command&gt; (tagged with its own name when it has
    /// no actions) and act_&lt;action&gt;.
    /// </summary>
    public class TaskController
    {
        private const int IconCount = 60;
        private static XmlDocument catalogue;

        private static XmlDocument Catalogue
        {
            get
            {
                if (catalogue == null)
                {
                    catalogue = new XmlDocument();
                    catalogue.Load(Path.Combine(Routines.GetApplicationPath(), "Commands.xml"));
                }
                return catalogue;
            }
        }

        public void LoadCatagoryView(TreeView tree)
        {
            tree.Nodes.Clear();
            tree.ImageList = GetGlobalIconList();
            foreach (XmlElement category in Catalogue.DocumentElement.SelectNodes("Category"))
            {
                var categoryNode = tree.Nodes.Add("cat_" + category.GetAttribute("Name"), category.GetAttribute("Text"),
                    ImageOf(category));
                foreach (XmlElement command in category.SelectNodes("Command"))
                {
                    var name = AppConstants.commandID_Code + command.GetAttribute("Id");
                    var commandNode = categoryNode.Nodes.Add(name, command.GetAttribute("Text"), ImageOf(command));
                    var actions = command.SelectNodes("Action");
                    if (actions.Count == 0)
                        commandNode.Tag = name;
                    foreach (XmlElement action in actions)
                        commandNode.Nodes.Add("act_" + action.GetAttribute("Id"), action.GetAttribute("Text"),
                            ImageOf(command));
                }
            }
        }

        /// <summary>The command icons; blank placeholders.</summary>
        public ImageList GetGlobalIconList()
        {
            var list = new ImageList();
            for (var index = 0; index < IconCount; index++)
                list.Images.Add(new Bitmap(16, 16));
            return list;
        }

        /// <summary>Asks for the task's password; a wrong one is told through LastErrorMessage.</summary>
        public Task ShowLoginBox(string fileName, Task task, ref DialogResult result)
        {
            using (var form = new Form())
            {
                var label = new Label { Text = "Password for " + Path.GetFileName(fileName), Left = 10, Top = 10, Width = 270 };
                var box = new TextBox { Name = "password", UseSystemPasswordChar = true, Left = 10, Top = 35, Width = 270 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 124, Top = 65 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 205, Top = 65 };
                form.Text = AppConstants.ElveRoTitle;
                form.ClientSize = new Size(290, 100);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.AddRange(new Control[] { label, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                result = form.ShowDialog();
                if (result == DialogResult.OK && !task.CheckPassword(box.Text))
                    task.LastErrorMessage = AppConstants.msg_WrongPassword;
            }
            return task;
        }

        /// <summary>
        /// A new command from the catalogue with its default parameters: the action named by elementCode,
        /// else the nettCommand-th action (1-based), else the first; null for an unknown command.
        /// </summary>
        public static Command CreateCommand(string commandId, string elementCode, string nettCommand)
        {
            var definition = Find(commandId);
            if (definition == null) return null;
            var actions = definition.SelectNodes("Action").Cast<XmlElement>().ToList();
            var source = definition;
            int number;
            if (actions.Count > 0)
            {
                source = actions.FirstOrDefault(a => a.GetAttribute("Id") == elementCode);
                if (source == null)
                    source = int.TryParse(nettCommand, out number) && number >= 1 && number <= actions.Count
                        ? actions[number - 1]
                        : actions[0];
            }
            var command = new Command(commandId, source == definition ? commandId : source.GetAttribute("Id"));
            command.Name = source.GetAttribute("Text");
            command.Group = definition.GetAttribute("Group");
            foreach (XmlElement parameter in source.SelectNodes("Parameter"))
                command.SetParameter(parameter.GetAttribute("Name"), parameter.GetAttribute("Value"));
            return command;
        }

        public static bool IsCbsCommand(ICommand command)
        {
            var definition = Find(command.Id);
            return definition == null || definition.GetAttribute("Cbs") != "false";
        }

        public static int GetImageIndex(ICommand command)
        {
            var definition = Find(command.Id);
            return definition == null ? 0 : ImageOf(definition);
        }

        private static XmlElement Find(string commandId)
        {
            return Catalogue.DocumentElement.SelectNodes("Category/Command").Cast<XmlElement>()
                .FirstOrDefault(c => c.GetAttribute("Id") == commandId);
        }

        private static int ImageOf(XmlElement element)
        {
            int image;
            return int.TryParse(element.GetAttribute("Image"), out image) ? image : 0;
        }
    }
}
