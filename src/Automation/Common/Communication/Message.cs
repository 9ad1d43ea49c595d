using System;
using System.IO;
using System.Xml;

using Automation.Common.Objects;

namespace Automation.Common.Communication
{
    /// <summary>
    /// One message of the debug link between the editor and the player. On the wire a message is one
    /// line of XML: &lt;Message Action="..."&gt;&lt;item key="" value=""/&gt;...&lt;/Message&gt;.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// KILL is the player's acknowledgement of a step (and the editor's ping); Kill is the
        /// editor's order to quit.
        /// </summary>
        public enum Actions
        {
            Ready,
            Continue,
            CurLineNumber,
            Variables,
            ShowVarAll,
            ShowVar,
            ShowVarCommand,
            HookEvent,
            RemoveHook,
            RemoveSnapPoint,
            KILL,
            Kill
        }

        public Message()
        {
            Parameters = new SerializableDictionary<string, string>();
        }

        public Actions ActionName { get; set; }

        public SerializableDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// The message as one line; line breaks inside values are written as character references.
        /// </summary>
        public string ToLine()
        {
            StringWriter text = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement("Message");
                writer.WriteAttributeString("Action", ActionName.ToString());
                Parameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads a line written by ToLine; the action name is case-sensitive (KILL and Kill differ).
        /// </summary>
        public static Message Parse(string line)
        {
            Message message = new Message();
            using (XmlReader reader = XmlReader.Create(new StringReader(line)))
            {
                reader.MoveToContent();
                message.ActionName = (Actions)Enum.Parse(typeof(Actions), reader.GetAttribute("Action"));
                message.Parameters.ReadXml(reader);
            }
            return message;
        }
    }
}
