using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Automation.Common;
using Automation.Core.TaskModel.CommandModel;

namespace TA.EditorX.Controller
{
    /// <summary>
    /// The expert view: the task as text, one command per line,
    /// <c>Id Action "Name" "Group" [disabled] [breakpoint] [snappoint] [hook] Param="value" ...</c>.
    /// Id and Action are quoted only when they hold a space, a quote or '='; inside quotes \" \\ \n \r \t
    /// are escapes. Blank lines are skipped. While the text is valid the task's commands follow it.
    /// </summary>
    public class ExpertViewControl : UserControl
    {
        private static readonly Regex Token =
            new Regex(@"\G\s*(?:(?<key>[^\s=""]+)=)?(?:""(?<q>(?:[^""\\]|\\.)*)""|(?<b>[^\s=""]+))");
        private static readonly string[] Flags = { "disabled", "breakpoint", "snappoint", "hook" };
        internal readonly TextBox Box = new TextBox();
        private readonly Label status = new Label();
        private bool loading;

        public ExpertViewControl()
        {
            Box.Multiline = true;
            Box.ScrollBars = ScrollBars.Both;
            Box.WordWrap = false;
            Box.AcceptsTab = true;
            Box.Dock = DockStyle.Fill;
            Box.Font = new Font(FontFamily.GenericMonospace, 9.75f);
            Box.TextChanged += OnTextChanged;
            status.Dock = DockStyle.Bottom;
            status.Height = 20;
            status.ForeColor = Color.DarkRed;
            Controls.Add(Box);
            Controls.Add(status);
            ValidSyntax = true;
        }

        /// <summary>Raised with the commands of valid text typed by the user.</summary>
        internal event Action<List<ICommand>> CommandsEdited;

        /// <summary>False while the text cannot be read as commands.</summary>
        public bool ValidSyntax { get; private set; }

        public override string Text
        {
            get { return Box.Text; }
            set { Box.Text = value; }
        }

        /// <summary>Shows the commands as text (not an edit).</summary>
        internal void ShowCommands(IEnumerable<ICommand> commands)
        {
            loading = true;
            Box.Text = commands == null ? string.Empty : ToText(commands);
            loading = false;
            ValidSyntax = true;
            status.Text = string.Empty;
        }

        internal static string ToText(IEnumerable<ICommand> commands)
        {
            var text = new StringBuilder();
            foreach (var command in commands)
            {
                text.Append(Field(command.Id)).Append(' ').Append(Field(command.Action));
                text.Append(" \"").Append(Escape(command.Name)).Append("\" \"").Append(Escape(command.Group)).Append('"');
                var flags = new[] { command.IsDisabled, command.HasBreakPoint, command.HasSnapPoint, command.HasHook };
                for (var i = 0; i < Flags.Length; i++)
                {
                    if (flags[i]) text.Append(' ').Append(Flags[i]);
                }
                foreach (DictionaryEntry p in command.Parameters)
                    text.Append(' ').Append(p.Key).Append("=\"").Append(Escape(p.Value as string)).Append('"');
                text.Append("\r\n");
            }
            return text.ToString();
        }

        /// <summary>Reads the text; null (and the line at fault in error) when it is not valid.</summary>
        internal static List<ICommand> Parse(string text, out string error)
        {
            var commands = new List<ICommand>();
            var lines = text.Split('\n');
            for (var n = 0; n < lines.Length; n++)
            {
                var line = lines[n].Trim();
                if (line.Length == 0) continue;
                var fields = new List<string>();
                Command command = null;
                var at = 0;
                while (at < line.Length)
                {
                    var m = Token.Match(line, at);
                    if (!m.Success) break;
                    var key = m.Groups["key"].Success ? m.Groups["key"].Value : null;
                    var value = m.Groups["q"].Success ? Unescape(m.Groups["q"].Value) : m.Groups["b"].Value;
                    if (command == null && key == null)
                    {
                        fields.Add(value);
                        if (fields.Count == 4)
                            command = new Command(fields[0], fields[1]) { Name = fields[2], Group = fields[3] };
                    }
                    else if (command != null && key != null) command.SetParameter(key, value);
                    else if (command != null && m.Groups["b"].Success && Array.IndexOf(Flags, value) >= 0)
                        SetFlag(command, value);
                    else break;
                    at = m.Index + m.Length;
                }
                if (command == null || at < line.Length)
                {
                    error = string.Format("Line {0}: expected Id Action \"Name\" \"Group\", flags ({1}) and Param=\"value\"",
                        n + 1, string.Join(", ", Flags));
                    return null;
                }
                commands.Add(command);
            }
            error = string.Empty;
            return commands;
        }

        private static void SetFlag(ICommand command, string flag)
        {
            if (flag == Flags[0]) command.IsDisabled = true;
            else if (flag == Flags[1]) command.HasBreakPoint = true;
            else if (flag == Flags[2]) command.HasSnapPoint = true;
            else command.HasHook = true;
        }

        private static string Field(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[^\s=""]+$") ? value : "\"" + Escape(value) + "\"";
        }

        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"")
                .Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\(.)", m =>
                m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value,
                RegexOptions.Singleline);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (loading) return;
            try
            {
                string error;
                var commands = Parse(Box.Text, out error);
                ValidSyntax = commands != null;
                status.Text = error;
                if (commands != null && CommandsEdited != null) CommandsEdited(commands);
            }
            catch (Exception ex)
            {
                Log.Write(Log.Modules.Editor, Log.LogTypes.Error, "Unable to read the expert view", string.Empty, ex);
            }
        }
    }
}
