using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Automation.Common;
using Automation.Common.Objects;
using Automation.Core.Shared.Enums;
using Automation.Core.TaskModel.CommandModel;

namespace Automation.Core.TaskModel
{
    public interface ITask
    {
        List<ICommand> Commands { get; }
    }

    /// <summary>
    /// A task and its file: &lt;Task Password=""&gt; holding &lt;Variables&gt; (item key/value) and
    /// &lt;Commands&gt; (Command with its flags and Parameter elements).
    /// </summary>
    public class Task : ITask
    {
        private string passwordHash = string.Empty;

        public Task()
        {
            Commands = new List<ICommand>();
            Variables = new SerializableDictionary<string, string>();
            FilePath = string.Empty;
            LastErrorMessage = string.Empty;
        }

        /// <summary>
        /// Reads the file. Failures are told through LastErrorMessage: result_FileinUse (the file is
        /// read all the same), result_WrongTask for XML that is no task, result_Unrecognized for
        /// anything else.
        /// </summary>
        public Task(string fileName, TaskOpenModes mode) : this()
        {
            FilePath = fileName;
            var document = new XmlDocument();
            try
            {
                string text;
                try
                {
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        text = new StreamReader(stream).ReadToEnd();
                }
                catch (IOException)
                {
                    LastErrorMessage = AppConstants.result_FileinUse;
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        text = new StreamReader(stream).ReadToEnd();
                }
                document.LoadXml(text);
            }
            catch (XmlException ex)
            {
                LastErrorMessage = AppConstants.result_Unrecognized + ": " + ex.Message;
                return;
            }
            if (document.DocumentElement.Name != "Task")
            {
                LastErrorMessage = AppConstants.result_WrongTask;
                return;
            }
            Read(document.DocumentElement);
        }

        public string FilePath { get; set; }
        public string LastErrorMessage { get; set; }
        public List<ICommand> Commands { get; private set; }
        public SerializableDictionary<string, string> Variables { get; private set; }

        public bool IsPasswordRequired(PasswordOptions option)
        {
            return passwordHash.Length > 0;
        }

        public bool CheckPassword(string password)
        {
            return HashPassword(password) == passwordHash;
        }

        public static string HashPassword(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>Writes the task to the file; returns an empty string or why it failed.</summary>
        public string Save(string fileName)
        {
            try
            {
                if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0)
                    return string.Format(AppConstants.msg_TaskFileReadOnly, fileName);
                var settings = new XmlWriterSettings { Indent = true };
                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = XmlWriter.Create(stream, settings))
                    Write(writer);
                FilePath = fileName;
                return string.Empty;
            }
            catch (UnauthorizedAccessException)
            {
                return string.Format(AppConstants.msg_TaskFileReadOnly, fileName);
            }
            catch (IOException)
            {
                return AppConstants.result_FileinUse;
            }
        }

        public void Close()
        {
            Commands.Clear();
        }

        private void Read(XmlElement root)
        {
            passwordHash = root.GetAttribute("Password");
            foreach (XmlElement item in root.SelectNodes("Variables/item"))
                Variables[item.GetAttribute("key")] = item.GetAttribute("value");
            foreach (XmlElement element in root.SelectNodes("Commands/Command"))
            {
                var command = new Command(element.GetAttribute("Id"), element.GetAttribute("Action"));
                command.Name = element.GetAttribute("Name");
                command.Group = element.GetAttribute("Group");
                command.IsDisabled = element.GetAttribute("Disabled") == "true";
                command.HasBreakPoint = element.GetAttribute("BreakPoint") == "true";
                command.HasSnapPoint = element.GetAttribute("SnapPoint") == "true";
                command.HasHook = element.GetAttribute("Hook") == "true";
                foreach (XmlElement parameter in element.SelectNodes("Parameter"))
                    command.SetParameter(parameter.GetAttribute("Name"), parameter.GetAttribute("Value"));
                Commands.Add(command);
            }
        }

        private void Write(XmlWriter writer)
        {
            writer.WriteStartElement("Task");
            if (passwordHash.Length > 0) writer.WriteAttributeString("Password", passwordHash);
            writer.WriteStartElement("Variables");
            Variables.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("Commands");
            foreach (var command in Commands)
            {
                writer.WriteStartElement("Command");
                writer.WriteAttributeString("Id", command.Id);
                writer.WriteAttributeString("Action", command.Action);
                writer.WriteAttributeString("Name", command.Name);
                writer.WriteAttributeString("Group", command.Group);
                writer.WriteAttributeString("Disabled", command.IsDisabled ? "true" : "false");
                writer.WriteAttributeString("BreakPoint", command.HasBreakPoint ? "true" : "false");
                writer.WriteAttributeString("SnapPoint", command.HasSnapPoint ? "true" : "false");
                writer.WriteAttributeString("Hook", command.HasHook ? "true" : "false");
                foreach (System.Collections.DictionaryEntry p in command.Parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Name", (string)p.Key);
                    writer.WriteAttributeString("Value", p.Value as string ?? string.Empty);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
