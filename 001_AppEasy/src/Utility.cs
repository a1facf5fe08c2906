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
    }
}
