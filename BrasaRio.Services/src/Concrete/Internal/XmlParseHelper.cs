/*
 * Finds elements by local name alone, ignoring namespaces, and returns the first match in document
 * order or null when none exists. The value methods return that element's concatenated text.
 */
using System.Linq;
using System.Xml.Linq;


namespace BrasaRio.Services.Concrete.Internal
{
    public class XmlParseHelper
    {
        internal string GetElementValue(XDocument xml, string elementName)
        {
            return xml.Descendants().FirstOrDefault(e => e.Name.LocalName == elementName)?.Value;
        }

        internal string GetChildElementValue(XElement xmlElement, string elementName)
        {
            // Searches descendants only, so xmlElement itself is never matched.
            return xmlElement.Descendants().FirstOrDefault(e => e.Name.LocalName == elementName)?.Value;
        }

        internal XElement GetElement(XDocument xml, string elementName)
        {
            return xml.Descendants().FirstOrDefault(e => e.Name.LocalName == elementName);
        }

    }
}
