using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace AppEasy
{
    // helpers for the project file
    public static class Utility
    {
        // write one attribute of the open element
        public static void SaveAttribute(XmlWriter writer, string name, string value)
        {
            writer.WriteAttributeString(name, value);
        }

        // read one attribute, or the default when the element has none of that name
        public static string LoadAttribute(XElement element, string name, string defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                return defaultValue;
            }
            return attribute.Value;
        }

        // write a project file: a Project element with the settings, then one Asset element per group
        public static void SaveProject(string file, Settings settings, List<Asset> assets)
        {
            XmlWriterSettings format = new XmlWriterSettings();
            format.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(file, format))
            {
                writer.WriteStartElement("Project");
                settings.Save(writer);
                foreach (Asset group in assets)
                {
                    group.Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        // read a project file into new settings, and its groups into assets
        public static Settings LoadProject(string file, List<Asset> assets)
        {
            XElement root = XElement.Load(file);
            Settings settings = new Settings();
            settings.Load(root.Element("Deployment"));
            foreach (XElement element in root.Elements("Asset"))
            {
                Asset group = new Asset();
                group.Load(element);
                assets.Add(group);
            }
            return settings;
        }
    }
}
