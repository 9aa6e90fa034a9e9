/*
 * Base for XML helpers: flags are "1"/"0", and anything else or missing reads false.
 */
using System.Xml.Linq;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
    public abstract class XmlHelper
    {
        internal bool GetBoolAttributeValue(XElement element,
            string attributeName) =>
            element?.Attribute(attributeName)?.Value == "1";

        internal string BoolToString(bool value) =>
            value ? "1" : "0";
    }
}
