using System.IO;
using System.Xml;

namespace Automation.Common.Configuration
{
    public enum ProductComponents
    {
        Configurator,
        Editor
    }

    /// <summary>
    /// The settings file Settings.xml beside the program:
    /// &lt;Settings&gt;&lt;Component Name=""&gt;&lt;Section Name=""&gt;&lt;Value Key=""&gt;text&lt;/Value&gt;.
    /// </summary>
    public static class ProductConfiguration
    {
        private static readonly object sync = new object();

        public static string FilePath
        {
            get { return Path.Combine(Routines.GetApplicationPath(), "Settings.xml"); }
        }

        public static string GetValue(ProductComponents component, string section, string key, string defaultValue)
        {
            lock (sync)
            {
                var value = Find(Load(), component, section, key, false);
                return value == null ? defaultValue : value.InnerText;
            }
        }

        public static void SetValue(ProductComponents component, string section, string key, string value)
        {
            lock (sync)
            {
                var document = Load();
                Find(document, component, section, key, true).InnerText = value;
                document.Save(FilePath);
            }
        }

        private static XmlDocument Load()
        {
            var document = new XmlDocument();
            if (File.Exists(FilePath))
                document.Load(FilePath);
            else
                document.AppendChild(document.CreateElement("Settings"));
            return document;
        }

        private static XmlElement Find(XmlDocument document, ProductComponents component, string section, string key,
            bool create)
        {
            var element = Child(document.DocumentElement, "Component", "Name", component.ToString(), create);
            element = element == null ? null : Child(element, "Section", "Name", section, create);
            return element == null ? null : Child(element, "Value", "Key", key, create);
        }

        private static XmlElement Child(XmlElement parent, string name, string attribute, string value, bool create)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                var element = node as XmlElement;
                if (element != null && element.Name == name && element.GetAttribute(attribute) == value)
                    return element;
            }
            if (!create) return null;
            var child = parent.OwnerDocument.CreateElement(name);
            child.SetAttribute(attribute, value);
            parent.AppendChild(child);
            return child;
        }
    }
}
