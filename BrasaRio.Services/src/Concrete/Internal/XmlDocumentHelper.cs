/*
 * Loads, saves and inspects XML documents stored either on the WebDAV server or in local files.
 * The two read methods share one fallback: content that fails to parse is replaced by an empty
 * document whose root is named by RootElementName, so that property must be set before a read.
 * Writes serialize the document to memory and hand it either to the WebDAV helper for upload and
 * check-in or to the file system helper. CanEditFile checks the file's check-out state on the
 * server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;

using System.Xml;
using System.Xml.Linq;

namespace BrasaRio.Services.Concrete.Internal
{
    public class XmlDocumentHelper
    {
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IContext context;

        internal string RootElementName { get; set; }

        public XmlDocumentHelper(WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, IContext context)
        {
            this.webDavHelper = webDavHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.context = context;         
        }

        internal async Task<XDocument> GetXmlContent(string filePath, bool checkOutFile)
        {   
            var metaDescriptor = new ObjectDescriptor { Path = new DavPath(filePath) };

            XDocument xml;
            using (Stream content = await webDavHelper.SyncAndGetDocument(metaDescriptor, checkOutFile))
            {
                try
                {
                    xml = XDocument.Load(content);
                }
                catch (XmlException)
                {
                    // Unparseable or empty content yields a fresh document instead of an
                    // exception, so callers get a document with a root either way.
                    xml = CreateRootElement();
                }
                content.Close();
            }
            return xml;
        }

        internal async Task<XDocument> GetLocalXmlContent(string filePath)
        {   
            XDocument xml;
            using (Stream content = fileSystemHelper.LoadFile(filePath))
            {
                try
                {
                    xml = XDocument.Load(content);
                }
                catch (XmlException)
                {
                    xml = CreateRootElement();
                }
                content.Close();
            }
            // Loading is synchronous, so the task is already complete when returned.
            return await Task.FromResult(xml);
        }

        internal void UpdateLocalDocument(XDocument documentXml, string filePath)
        {   
            using (var newFileContent = new MemoryStream())
            {
                documentXml.Save(newFileContent);
                fileSystemHelper.SaveFile(filePath, newFileContent, false);
            }
        }

        internal async Task UpdateDocumentContent(XDocument documentXml, ObjectDescriptor fileDescriptor)
        {   
            using (var newFileContent = new MemoryStream())
            {
                documentXml.Save(newFileContent);
                await webDavHelper.UploadAndCheckInDocument(fileDescriptor, newFileContent);
            }
        }

        internal bool PathExistsInDocument(XDocument documentXml, string path)
        {
            // Compares each url element's decoded text with path exactly, at any depth below the
            // root. The root itself is not checked, and a document without a root throws.
            return documentXml.Root.Descendants().Any(e => e.Name.LocalName == "url" && EncodingHelper.DecodeUrlLikeHttpUtility(e.Value) == path);            
        }

        internal async Task<bool> CanEditFile(string documentPath)
        {
            // Only the document itself is queried, for its check-out flag and its check-out user.
            var properties = await webDavHelper.Client.PropertyFind(new DavPath(documentPath), Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.CheckedOut, PropertiesToFind.CheckOutUserName });              

            var isCheckedOut = properties.FoundObjects?.FirstOrDefault()?.FoundProperties.Any(p => p.Id == "DAV:checked-out") ?? false;
            var checkOutUserId = properties.FoundObjects?.FirstOrDefault()?.FoundProperties.FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString();

            // Editable only when the server reports the file checked out and the check-out user
            // equals the current user name exactly. A file checked out by another user, a file not
            // checked out, or a response with no objects gives false.
            if (isCheckedOut && checkOutUserId == context.UserName)
                return true;
            
            return false;
        }

        private XDocument CreateRootElement()
        {           
            var declaration = new XDeclaration("1.0", "utf-8", "no");             
            return new XDocument(declaration, new XElement(RootElementName));
        }
    }
}
