/*
 * Writes an object of a class type to an XML file with XmlSerializer and reads one back from a
 * stream or a string. A null input writes no file and reads as null. XML whose root element does
 * not match the type also reads as null.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BrasaRio.Client.Helpers
{
  public static class XmlSerializerHelper
  {
    public static void Serialize<T>(T value, string filePath) where T : class
    {
      if (value != null)
      {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // FileMode.Create replaces any file that already exists at that path.
        using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
          serializer.Serialize(fs, value);
        }
      }
    }

    public static T Deserialize<T>(Stream stream)
      where T : class
    {
      if (stream != null)
      {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // With XmlResolver set to null, the reader does not fetch external entities or DTDs that
        // the input refers to.
        using (XmlReader reader = new XmlTextReader(stream) { XmlResolver = null })
        {
          // CanDeserialize checks the root element against what the serializer expects. A mismatch
          // returns null instead of throwing, though malformed XML can still throw.
          if (serializer.CanDeserialize(reader))
          {
            return serializer.Deserialize(reader) as T;
          }
        }
      }

      return default(T);
    }

    public static T Deserialize<T>(string content)
      where T : class
    {
      if (!string.IsNullOrEmpty(content))
      {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (XmlReader reader = new XmlTextReader(new StringReader(content)) { XmlResolver = null })
        {
          if (serializer.CanDeserialize(reader))
          {
            return serializer.Deserialize(reader) as T;
          }
        }
      }

      return default(T);
    }
  }
}
