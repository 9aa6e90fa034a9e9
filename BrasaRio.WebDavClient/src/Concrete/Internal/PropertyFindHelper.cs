/*
 * Builds the XML bodies for WebDAV requests and turns multistatus responses into lists of
 * FoundObject. The request builders are PROPFIND (single or batch with target hrefs), PROPPATCH,
 * version-tree, version-control and runreport. Each builder opens its own XmlWriter. Most write
 * into a StringBuilder as a fragment with no declaration, and the runreport builder writes into a
 * rewound MemoryStream. Property lists go through WriteProperties, which gives every non-DAV
 * namespace a generated prefix before writing the prop element. Responses come in as a string or
 * as HttpContent; both overloads wrap the input in an async XmlReader and hand it to one private
 * loop that builds FoundObject items, and GetSubscriptions maps those items further.
 */
namespace BrasaRio.WebDavClient.Concrete.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using BrasaRio.Utils;
    using BrasaRio.WebDavClient.Models;
    using BrasaRio.WebDavClient.Models.Subscriptions;

    /// <summary>
    /// Holds no fields, so calls share no state; every method creates and disposes its own writer
    /// or reader.
    /// </summary>
    public class PropertyFindHelper
    {
        /// <summary>
        /// Maps the enum onto the WebDAV Depth header values; any enum value other than the three
        /// listed throws NotSupportedException.
        /// </summary>
        internal string CreateDepthValue(Depth depth)
        {
            switch (depth)
            {
                case Depth.CurrentOnly:
                    return "0";

                case Depth.Children:
                    return "1";

                case Depth.Infinity:
                    return "infinity";

                default:
                    throw new NotSupportedException("Passed depth is not supported!");
            }
        }

        /// <summary>
        /// A null or empty list produces an allprop request instead of a prop list; otherwise
        /// WriteProperties writes the namespace declarations and the empty property elements inside
        /// propfind.
        /// </summary>
        internal string CreatePropertyFindQuery(List<PropertyToFind> properties)
        {
            var sb = new StringBuilder();
            var xmlSetting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment,
                NamespaceHandling = NamespaceHandling.OmitDuplicates
            };

            using (var xmlWriter = XmlWriter.Create(sb, xmlSetting))
            {
                xmlWriter.WriteStartElement(DavConstants.Dav, "propfind", DavConstants.Namespace);

                if (properties == null || !properties.Any())
                {
                    xmlWriter.WriteStartElement(DavConstants.Dav, "allprop", DavConstants.Namespace);
                    xmlWriter.WriteEndElement();
                }
                else
                {
                    WriteProperties(xmlWriter, properties);
                }

                xmlWriter.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same body as CreatePropertyFindQuery plus a target element holding one href per path;
        /// paths must not be null (Any throws), and an empty list leaves the target element out.
        /// </summary>
        internal string CreateBatchPropertyFindQuery(List<DavPath> paths, List<PropertyToFind> properties)
        {
            var sb = new StringBuilder();
            var xmlSetting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment,
                NamespaceHandling = NamespaceHandling.OmitDuplicates
            };

            using (var xmlWriter = XmlWriter.Create(sb, xmlSetting))
            {
                xmlWriter.WriteStartElement(DavConstants.Dav, "propfind", DavConstants.Namespace);

                if (properties == null || !properties.Any())
                {
                    xmlWriter.WriteStartElement(DavConstants.Dav, "allprop", DavConstants.Namespace);
                    xmlWriter.WriteEndElement();
                }
                else
                {
                    WriteProperties(xmlWriter, properties);
                }

                if (paths.Any())
                {
                    xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Target, DavConstants.Namespace);
                    foreach (var path in paths)
                    {
                        // The raw path value goes through EncodingHelper.EncodePath before it
                        // becomes href text; the XmlWriter only adds XML escaping on top.
                        var encodedPath = EncodingHelper.EncodePath(path.GetValue());
                        xmlWriter.WriteElementString(DavConstants.Dav, "href", DavConstants.Namespace, encodedPath);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// For each parsed object, the display name comes from displayname in the DAV namespace and
        /// the type from EmailNotification in the Brasario namespace. A numeric text such as "2" is
        /// cast to (SubscriptionType)2 without a range check; a missing, empty or non-numeric value
        /// such as "abc" gives default(SubscriptionType).
        /// </summary>
        internal async Task<List<Subscription>> GetSubscriptions(string responseXmlString)
        {
            return (await ReadFoundObjects(responseXmlString))
                .Select(o =>
                {
                    var subscriptionType = o.FoundProperties?.FirstOrDefault(p =>
                            p.Name == "EmailNotification" && p.Namespace == DavConstants.BrasarioNameSpace)
                        ?.Value
                        ?.ToString();
                    return new Subscription()
                    {
                        Path = o.Path.GetValue(),
                        Name = o.FoundProperties?.FirstOrDefault(p =>
                                p.Name == "displayname" && p.Namespace == DavConstants.Namespace)
                            ?.Value
                            ?.ToString(),
                        SubscriptionType = !string.IsNullOrEmpty(subscriptionType) &&
                                           int.TryParse(subscriptionType, out int subscriptionTypeIntValue)
                            ? (SubscriptionType)subscriptionTypeIntValue
                            : default(SubscriptionType)
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Null or empty text returns an empty list without creating a reader; otherwise the string
        /// is read through an async XmlReader that is disposed once parsing ends.
        /// </summary>
        internal async Task<List<FoundObject>> ReadFoundObjects(string responseXmlString)
        {
            if (string.IsNullOrEmpty(responseXmlString))
            {
                return new List<FoundObject>();
            }

            var stringReader = new StringReader(responseXmlString);
            var settings = new XmlReaderSettings
            {
                Async = true
            };

            using (var reader = XmlReader.Create(stringReader, settings))
            {
                var result = await ReadFoundObjects(reader);

                return result;
            }
        }

        /// <summary>
        /// Only a declared length of zero short-circuits; when ContentLength is unknown (null) the
        /// body is still read. The stream is decoded as UTF-8, and both the stream and the reader
        /// are disposed after parsing.
        /// </summary>
        internal async Task<List<FoundObject>> ReadFoundObjects(HttpContent content)
        {
            if (content.Headers.ContentLength == 0)
            {
                return new List<FoundObject>();
            }

            using (var stream = await content.ReadAsStreamAsync())
            {
                var textReader = new StreamReader(stream, Encoding.UTF8);
                var settings = new XmlReaderSettings
                {
                    Async = true
                };

                using (var reader = XmlReader.Create(textReader, settings))
                {
                    var result = await ReadFoundObjects(reader);

                    return result;
                }
            }
        }

        /// <summary>
        /// Walks the response node by node. A response start tag begins a fresh object, and href
        /// sets its path and type. A prop element is captured whole, and the following status
        /// decides whether that prop's children count as found or missed. The response end tag
        /// appends the object, so results keep document order, one per closed response.
        /// </summary>
        private async Task<List<FoundObject>> ReadFoundObjects(XmlReader reader)
        {
            var foundResult = new List<FoundObject>();

            // Placeholder used only until the first response start; it has no property lists, so a
            // status element met before any response would fail on the null lists.
            var foundObject = new FoundObject();

            // Starts as an empty element, so a status that arrives before any prop adds no
            // properties.
            var prop = new XElement("prop");
            while (await reader.ReadAsync())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // reader.Name is the qualified name including any prefix, so these checks
                    // match only when the server's prefix yields exactly the text in the
                    // DavConstants values.
                    if (reader.Name == DavConstants.Response)
                    {
                        foundObject = new FoundObject
                        {
                            FoundProperties = new List<PropertyFound>(),
                            MissedProperties = new List<PropertyToFind>(),
                        };
                    }

                    if (reader.Name == DavConstants.Href)
                    {
                        var path = await reader.ReadElementContentAsStringAsync();
                        // A non-empty href is URL-decoded into the path, and an empty one gives a
                        // DavPath over an empty string.
                        foundObject.Path = !string.IsNullOrEmpty(path)
                            ? new DavPath(EncodingHelper.DecodeUrlLikeHttpUtility(path))
                            : new DavPath(string.Empty);

                        // folder name always ends with / and path ends without / in other cases.
                        // right now we don't have any other explicit way of checking it
                        foundObject.Type = foundObject.Path.EndsWith("/")
                            ? FoundObjectType.Folder
                            : FoundObjectType.Document;
                    }

                    if (reader.Name == DavConstants.Prop)
                    {
                        try
                        {
                            // XNode.ReadFrom consumes the whole prop subtree into an XElement; any
                            // failure is rethrown as ConstraintException whose message is the
                            // current object's path.
                            prop = (System.Xml.Linq.XElement)XNode.ReadFrom(reader);
                        }
                        catch (Exception e)
                        {
                            throw new ConstraintException(foundObject.Path.ToString(), e);
                        }
                    }

                    if (reader.Name == DavConstants.Status)
                    {
                        var statusContent = await reader.ReadElementContentAsStringAsync();
                        // Success is a substring test on the status text: "HTTP/1.1 200 OK" marks
                        // the properties found, while "HTTP/1.1 404 Not Found" marks them missed.
                        var success = statusContent.Contains("OK");

                        // Keeps only the direct children of prop elements, so nested value
                        // elements are not reported as properties of their own.
                        var elements = prop.Descendants().Where(p => p.Parent?.Name.LocalName == DavConstants.Prop);
                        foreach (var element in elements)
                        {
                            if (success)
                            {
                                var found = new PropertyFound
                                {
                                    Name = element.Name.LocalName,
                                    Namespace = element.Attribute(DavConstants.Xmlns)?.Value ?? DavConstants.Namespace
                                };
                                // A leaf element stores its text, and an element with children
                                // stores the lazy sequence of its child elements instead of a
                                // string.
                                if (!element.HasElements)
                                {
                                    found.Value = element.Value;
                                }
                                else
                                {
                                    var e = element.Elements();
                                    found.Value = e;
                                }

                                foundObject.FoundProperties.Add(found);
                            }
                            else
                            {
                                foundObject.MissedProperties.Add(new PropertyToFind
                                {
                                    Name = element.Name.LocalName,
                                    Namespace = element.Attribute(DavConstants.Xmlns)?.Value ?? DavConstants.Namespace
                                });
                            }
                        }
                    }
                }

                // Adding happens only here, so an object whose response element never closes is
                // dropped.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == DavConstants.Response)
                {
                    foundResult.Add(foundObject);
                }
            }

            return foundResult;
        }

        /// <summary>
        /// Unlike the PROPFIND builders there is no allprop fallback: properties must be non-null,
        /// and an empty list writes an empty prop element.
        /// </summary>
        internal string CreateVersionTreeQuery(List<PropertyToFind> properties)
        {
            var sb = new StringBuilder();
            var xmlSetting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment,
            };

            using (var xmlWriter = XmlWriter.Create(sb, xmlSetting))
            {
                xmlWriter.WriteStartElement(DavConstants.Dav, "version-tree", DavConstants.Namespace);
                WriteProperties(xmlWriter, properties);
                xmlWriter.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes a version-control element holding a version element with one URL-encoded href.
        /// The inner elements pass only the namespace, so the writer reuses the D prefix already in
        /// scope.
        /// </summary>
        internal string CreateVersionControlSourceQuery(string sourceUrl)
        {
            var sb = new StringBuilder();
            var xmlSetting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment,
            };

            using (var xmlWriter = XmlWriter.Create(sb, xmlSetting))
            {
                xmlWriter.WriteStartElement("D", "version-control", DavConstants.Namespace);
                xmlWriter.WriteStartElement("version", DavConstants.Namespace);

                xmlWriter.WriteElementString(DavConstants.Href, DavConstants.Namespace,
                    EncodingHelper.EncodeUrl(sourceUrl));

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes a UTF-32 runreport document with its XML declaration and returns the stream
        /// rewound to the start; the caller owns and must dispose the returned stream.
        /// </summary>
        internal Stream CreateRunReportQuery(string name, string nonce, IDictionary<string, string> parameters)
        {
            var stream = new MemoryStream();
            // leaveOpen is true so disposing the StreamWriter flushes the text without closing the
            // MemoryStream that is returned.
            using (var textWriter = new StreamWriter(stream, Encoding.UTF32, 1024, true))
            {
                var xmlSetting = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF32
                };
                using (var xmlWriter = XmlWriter.Create(textWriter, xmlSetting))
                {
                    xmlWriter.WriteStartElement("runreport");
                    xmlWriter.WriteAttributeString("name", name);
                    xmlWriter.WriteAttributeString("nonce", nonce);
                    
                    xmlWriter.WriteStartElement("parameters");
                    
                    // Each dictionary entry becomes one parameter element with id and value
                    // attributes; an empty dictionary leaves parameters empty, and a null one
                    // throws.
                    foreach (var parameter in parameters)
                    {
                        xmlWriter.WriteStartElement("parameter");
                        xmlWriter.WriteAttributeString("id", parameter.Key);
                        xmlWriter.WriteAttributeString("value", parameter.Value);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
            }

            // Writing leaves the position at the end, so without this rewind a reader of the
            // stream would see no data.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Must run while the parent start tag (propfind or version-tree) is still open, because
        /// the xmlns declarations are written as attributes of that element. Prefixes follow first
        /// appearance and skip null, empty and DAV namespaces. For example, namespaces [DAV, urn:a,
        /// urn:b, urn:a] map urn:a to NS0 and urn:b to NS1.
        /// </summary>
        private void WriteProperties(XmlWriter xmlWriter, List<PropertyToFind> properties)
        {
            var uniqueNamespaces = properties.Select(p => p.Namespace)
                .Where(n => !string.IsNullOrEmpty(n) && n != DavConstants.Namespace)
                .Distinct();

            var counter = 0;
            var namespacesWithShortForms = new Dictionary<string, string>();

            foreach (var n in uniqueNamespaces)
            {
                var newShortForm = "NS" + counter++;
                namespacesWithShortForms[n] = newShortForm;
                xmlWriter.WriteAttributeString(DavConstants.Xmlns, newShortForm, string.Empty, n);
            }

            xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Prop, DavConstants.Namespace);
            foreach (var property in properties)
            {
                // DAV and empty namespaces have no generated prefix and take the else branch,
                // where the writer resolves an in-scope prefix or declares the namespace locally.
                // A null namespace writes the element with no namespace.
                if (property.Namespace != null)
                {
                    string propertyNamespaceShort = null;

                    if (namespacesWithShortForms.TryGetValue(property.Namespace, out propertyNamespaceShort))
                    {
                        xmlWriter.WriteStartElement(propertyNamespaceShort, property.Name, property.Namespace);
                    }
                    else
                    {
                        xmlWriter.WriteStartElement(property.Name, property.Namespace);
                    }
                }
                else
                {
                    xmlWriter.WriteStartElement(string.Empty, property.Name, string.Empty);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Splits properties by their Remove flag into a set block followed by a remove block, each
        /// omitted when empty, and declares the prefixes for both groups on propertyupdate. There
        /// is no null-namespace branch here, so every property needs a non-null Namespace;
        /// Dictionary.TryGetValue rejects null keys.
        /// </summary>
        internal string CreatePropertyPatchQuery(List<PropertyToUpdate> properties)
        {
            var sb = new StringBuilder();
            var xmlSetting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment,
                NamespaceHandling = NamespaceHandling.OmitDuplicates
            };

            using (var xmlWriter = XmlWriter.Create(sb, xmlSetting))
            {
                xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.PropertyUpdate, DavConstants.Namespace);

                var toUpdate = properties.Where(p => !p.Remove).ToList();
                var toDelete = properties.Where(p => p.Remove).ToList();

                var uniqueNamespaces = properties.Select(p => p.Namespace)
                    .Where(n => !string.IsNullOrEmpty(n) && n != DavConstants.Namespace)
                    .Distinct();

                var counter = 0;
                var namespacesWithShortForms = new Dictionary<string, string>();

                foreach (var n in uniqueNamespaces)
                {
                    var newShortForm = "NS" + counter++;
                    namespacesWithShortForms[n] = newShortForm;
                    xmlWriter.WriteAttributeString(DavConstants.Xmlns, newShortForm, string.Empty, n);
                }

                if (toUpdate.Any())
                {
                    xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Set, DavConstants.Namespace);
                    xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Prop, DavConstants.Namespace);
                    foreach (var property in toUpdate)
                    {
                        string propertyNamespaceShort = null;
                        if (namespacesWithShortForms.TryGetValue(property.Namespace, out propertyNamespaceShort))
                        {
                            xmlWriter.WriteStartElement(propertyNamespaceShort, property.Name, property.Namespace);
                        }
                        else
                        {
                            xmlWriter.WriteStartElement(property.Name, property.Namespace);
                        }

                        // A value whose ToString is null or empty leaves the property element
                        // empty. Three Brasario properties get structured child content, and every
                        // other value is written as escaped text.
                        if (!string.IsNullOrEmpty(property.Value?.ToString()))
                        {
                            if (property.Name == "folder-meta-tag-order" && property.Namespace == DavConstants.BrasarioNameSpace)
                            {
                                WriteFolderTagOrderElementValue(property.Value, xmlWriter);
                            }
                            else if(property.Name == DavConstants.ViewColumns && property.Namespace == DavConstants.BrasarioNameSpace)
                            {
                                WriteViewColumnsElementValue(property.Value, xmlWriter);
                            }
                            else if (property.Name == DavConstants.Filemetatags && property.Namespace == DavConstants.BrasarioNameSpace)
                            {
                                WriteFileMetatagsElementValue(property.Value, xmlWriter);
                            }
                            else
                            {
                                xmlWriter.WriteString(property.Value?.ToString());
                            }
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }

                // Removed properties are written as empty elements; any Value they carry is
                // ignored.
                if (toDelete.Any())
                {
                    xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Remove, DavConstants.Namespace);
                    xmlWriter.WriteStartElement(DavConstants.Dav, DavConstants.Prop, DavConstants.Namespace);
                    foreach (var property in toDelete)
                    {
                        string propertyNamespaceShort = null;
                        if (namespacesWithShortForms.TryGetValue(property.Namespace, out propertyNamespaceShort))
                        {
                            xmlWriter.WriteStartElement(propertyNamespaceShort, property.Name, property.Namespace);
                        }
                        else
                        {
                            xmlWriter.WriteStartElement(property.Name, property.Namespace);
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes children only when the value is a non-empty List&lt;string&gt;; any other value
        /// leaves the property element empty. The child elements use the DAV namespace.
        /// </summary>
        private void WriteFolderTagOrderElementValue(object value, XmlWriter xmlWriter)
        {
            if (value is List<string> tagIds && tagIds.Any())
            {
                WritePropertiesElements(tagIds, DavConstants.Namespace, xmlWriter);
            }
        }

        /// <summary>
        /// The columnlist wrapper is always written, so a value that is not a non-empty
        /// List&lt;string&gt; still produces an empty columnlist.
        /// </summary>
        private void WriteViewColumnsElementValue(object value, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(DavConstants.Columnlist, DavConstants.BrasarioNameSpace);

            if (value is List<string> tagIds && tagIds.Any())
            {
                WritePropertiesElements(tagIds, DavConstants.BrasarioNameSpace, xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one empty property element per entry, with the entry as its tag attribute after
        /// GetTagIdAttribute rewrites it.
        /// </summary>
        private void WritePropertiesElements(List<string> tagIds, string elementNamespace, XmlWriter xmlWriter)
        {
            foreach (var tag in tagIds)
            {
                xmlWriter.WriteStartElement(DavConstants.Property, elementNamespace);
                xmlWriter.WriteAttributeString("tag", GetTagIdAttribute(tag));
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// The metataglist wrapper appears only for a non-empty List&lt;Filemetatag&gt;; each
        /// metatag carries mandatory as "1" or "0" and its Id as name.
        /// </summary>
        private void WriteFileMetatagsElementValue(object value, XmlWriter xmlWriter)
        {
            if (value is List<Filemetatag> filemetatags && filemetatags.Any())
            {
                xmlWriter.WriteStartElement(DavConstants.Metataglist, DavConstants.BrasarioNameSpace);
                foreach (var filemetatag in filemetatags)
                {
                    xmlWriter.WriteStartElement(DavConstants.Metatag, DavConstants.BrasarioNameSpace);
                    xmlWriter.WriteAttributeString("mandatory", filemetatag.IsRequired ? "1" : "0");
                    xmlWriter.WriteAttributeString("name", GetTagIdAttribute(filemetatag.Id));
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Inserts a slash right after the first colon, so "ns:tag" becomes "ns:/tag" and "a:b:c"
        /// becomes "a:/b:c"; an id with no colon is returned unchanged, and a null id throws.
        /// </summary>
        private string GetTagIdAttribute(string tagId)
        {
            return tagId.Contains(':')
                ? tagId.Insert(tagId.IndexOf(':') + 1, "/")
                : tagId;
        }
    }
}
