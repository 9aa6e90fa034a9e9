/*
 * Manages administration templates, each an XML file whose TemplateRoot element nests Collection
 * (folder) and Document elements, every one with an optional properties block of tag values,
 * requested file tags and view columns and an optional permissions block. Reading parses the local
 * copy of a template with LINQ to XML, while a WebDAV property search decides which templates List
 * expands: only local files whose server checkout user is the current user. Create writes a new
 * file to the server and checks it out; Save, SaveFolder, SaveDocument and Delete first ask
 * CanEditFile and then rewrite the local copy, and deleting a whole template undoes the checkout
 * and removes the server file. Item paths read "Template/folder/.../name", with folders ending in
 * "/", and are split at the first '/' into the template name and a path resolved by
 * GetElementByPath.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using PropertiesToFind = BrasaRio.Services.Constants.PropertiesToFind;
using GroupPermission = BrasaRio.Services.Models.Permissions.GroupPermission;
using Template = BrasaRio.Services.Models.Administration.Templates.Template;

namespace BrasaRio.Services.Concrete.Administration
{
    public class TemplateService : BaseService, ITemplateService
    {
        /// <summary>
        /// Format pattern for the tracing and error scope; string.Format(ScopePrefix, "List") gives
        /// "Administration.TemplateService.List", which is passed to both the trace calls and
        /// HandleException.
        /// </summary>
        private const string ScopePrefix = "Administration.TemplateService.{0}";

        /// <summary>
        /// Maps between server and local file paths, and loads, lists, checks and removes local
        /// files.
        /// </summary>
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Gives access to the WebDAV client used for property searches, checkout, undo checkout
        /// and delete of template files on the server.
        /// </summary>
        private readonly WebDavHelper webDavHelper;
        /// <summary>
        /// Turns the XML lists under a properties element into column, requested-tag and tag-order
        /// descriptors.
        /// </summary>
        private readonly TagValueConverter tagValueConverter;
        /// <summary>
        /// Reads, writes and lock-checks template XML; the constructor sets its root element name.
        /// </summary>
        private readonly XmlDocumentHelper xmlDocumentHelper;
        /// <summary>
        /// Supplies the current user's name, which UnavailableDocuments compares with each
        /// template's checked-out-user property.
        /// </summary>
        private readonly IContext context;
        /// <summary>
        /// Supplies default column descriptors when a loaded template stores none.
        /// </summary>
        private readonly IFoldersService foldersService;
        /// <summary>
        /// Lists all groups; LoadPermissions fills in a default entry for each non-admin group from
        /// this list.
        /// </summary>
        private readonly UsersAndGroupsHelper usersAndGroupsHelper;

        public TemplateService(IContext context,
                               ILogger logger,
                               IFileSystemHelper fileSystemHelper,
                               WebDavHelper webDavHelper,
                               TagValueConverter tagValueConverter,
                               XmlDocumentHelper xmlDocumentHelper,
                               IFoldersService foldersService,
                               UsersAndGroupsHelper usersAndGroupsHelper)
            : base(context, logger)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.webDavHelper = webDavHelper;
            this.tagValueConverter = tagValueConverter;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.context = context;
            this.foldersService = foldersService;
            this.usersAndGroupsHelper = usersAndGroupsHelper;
            // Sets RootElementName on the injected helper instance itself rather than keeping it
            // in this service; if the same instance is shared, other users of it see TemplateRoot
            // as well.
            this.xmlDocumentHelper.RootElementName = "TemplateRoot";
        }

        /// <summary>
        /// Builds the top-level template tree. Local template files not held elsewhere get their
        /// full folder and document hierarchy, while templates listed by UnavailableDocuments are
        /// appended as locked entries without children. Any exception is passed to HandleException
        /// and null is returned.
        /// </summary>
        public async Task<List<TemplateTreeItem>> List()
        {
            string scope = string.Format(ScopePrefix, "List");
            try
            {
                // Stays null when tracing is off; TraceServiceCallEnd is only reached under the
                // same check, so the null is never used.
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                List<TemplateTreeItem> templateTree = new List<TemplateTreeItem>();
                string templateLocalPath = this.fileSystemHelper.LocalName(ObjectDescriptors.Templates);
                // Queried once before the loop, so every local file is matched against the same
                // server snapshot.
                List<NamedObjectDescriptor> unavailable = await UnavailableDocuments();
                List<string> xmlFiles = this.fileSystemHelper.ListFolderFiles(templateLocalPath, "template.xml");
                foreach (string templateFile in xmlFiles)
                {
                    // A local file is expanded only when its server name matches no unavailable
                    // path. A template checked out by another user, or whose checked-out-user
                    // property is missing, is therefore shown only through the locked entries
                    // added below.
                    bool exists = unavailable.All(d => d.Path.ToString() != this.fileSystemHelper.ServerName(templateFile));
                    if (exists)
                    {
                        // Strips the suffix from the file name. For example,
                        // "Invoice.template.xml" becomes "Invoice." after the replace and
                        // "Invoice" after the trim. The same name serves as Title and Path, and
                        // FillChildren builds child paths from it.
                        string templateName = this.fileSystemHelper.DocumentName(templateFile).Replace("template.xml", "").TrimEnd('.');
                        TemplateTreeItem templateTreeItem = new TemplateTreeItem
                                                            {
                                                                Title = templateName,
                                                                Path = templateName,
                                                                Type = TemplateItemType.Template,
                                                                IsLocked = false
                                                            };

                        // Malformed XML yields null here; the template is then still listed, but
                        // without children.
                        XDocument xmlContent = TemplateDocumentContent(templateFile);
                        if (xmlContent != null)
                        {
                            // Descendants searches the whole tree, so a TemplateRoot below another
                            // root element is also found; Load and the single-item loaders use
                            // Elements and look only at the document's root.
                            XElement rootElement = xmlContent.Descendants().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                            FillChildren(rootElement, templateTreeItem);
                        }
                        templateTree.Add(templateTreeItem);
                    }
                }

                // Locked entries take their Path from the file's server path, not from the bare
                // template name used for expanded entries.
                unavailable.ForEach(t =>
                                    {
                                        templateTree.Add(new TemplateTreeItem
                                                         {
                                                             Title = t.Name,
                                                             Path = t.Path.ToString(),
                                                             Type = TemplateItemType.Template,
                                                             IsLocked = true
                                                         });
                                    });

                // Orders expanded and locked entries together by Name, using an ordinal
                // case-insensitive comparison.
                templateTree.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return await Task.FromResult(templateTree);
            }
            catch (Exception ex)
            {
                // The method then returns null, so callers get null instead of an exception
                // whenever HandleException itself returns.
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads a whole template by name: its RetroApply flag, permissions, top-level tag values,
        /// columns and requested file tags. A null name throws ArgumentException before the try
        /// block, so it bypasses HandleException. A missing local file raises a ServiceException
        /// inside the try; that and any other failure go to HandleException, and null is returned.
        /// </summary>
        public async Task<Template> Load(string name)
        {
            string scope = string.Format(ScopePrefix, "Load");
            if (name == null)
            {
                throw new ArgumentException(nameof(name));
            }

            try
            {
                Stopwatch stopwatch = null;
                if (this.IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Load template {name}");
                }

                // Builds the path from the local templates folder, the name and ".template.xml";
                // for example, name "Invoice" gives that folder followed by
                // "Invoice.template.xml".
                var templateLocalPath = this.TemplateLocalFileName(name);
                if (!this.fileSystemHelper.CheckFile(templateLocalPath).Exists)
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_TeamplateThatYouAreTrying, name), ServiceExceptionKind.Error);
                }

                var template = new Template
                               {
                                   Name = name,
                                   Path = name,
                                   Permissions = new ObjectPermissions(),
                                   TagValues = new List<TagValue>(),
                                   Columns = new List<ITagDescriptor>(),
                                   RequestedTags = new List<FileMetatag>()
                               };

                XDocument xmlContent = TemplateDocumentContent(templateLocalPath);
                if (xmlContent != null)
                {
                    // Elements on an XDocument yields only its root, so here the template must be
                    // the document's root element. Otherwise rootElement is null, and the loaders
                    // below fall back to empty or default results.
                    XElement rootElement = xmlContent.Elements().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                    XElement propertiesElement = rootElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");

                    // Only the exact value "1" enables retroactive application; a missing
                    // attribute or any other value leaves the flag false. Save writes "1" when the
                    // flag is set.
                    template.ApplyRetrospectively = rootElement?.Attribute("RetroApply")?.Value == "1";

                    await this.LoadPermissionsAndTagValues(rootElement, template);

                    // Reads viewcolumns directly under the root. This result is used only when no
                    // properties element exists, because the other branch reads the columns again
                    // from properties.
                    var columns = this.LoadColumns(rootElement);
                    // Two layouts are read: settings placed directly under TemplateRoot, or
                    // settings inside a properties child, which is the form Save writes. In both
                    // cases, an empty column list is replaced by the folder service's default
                    // column descriptors.
                    if (propertiesElement == null)
                    {
                        template.Columns = columns.Any() ? columns : await this.foldersService.DefaultColumnDescriptors();
                        template.RequestedTags = this.LoadRequestedTags(rootElement);
                    }
                    else
                    {
                        columns = this.LoadColumns(propertiesElement);
                        template.Columns = columns.Any() ? columns : await this.foldersService.DefaultColumnDescriptors();
                        template.RequestedTags = this.LoadRequestedTags(propertiesElement);
                    }
                }

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }

                return template;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads one folder of a template from a path such as "Invoice/Archive/Old". The part
        /// before the first '/' names the template, "Old" becomes the folder's Name, and
        /// "Archive/Old" is looked up below TemplateRoot. A path without '/' makes Substring throw
        /// inside the try, so it ends in HandleException and null.
        /// </summary>
        public async Task<Folder> LoadFolder(string path)
        {
            string scope = string.Format(ScopePrefix, "LoadFolder");
            if (path == null)
            {
                throw new ArgumentException(nameof(path));
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Load folder {path}");
                }

                string templateName = path.Substring(0, path.IndexOf('/'));
                string templateLocalPath = TemplateLocalFileName(templateName);
                if (!this.fileSystemHelper.CheckFile(templateLocalPath).Exists)
                {
                    throw new ServiceException(
                                               string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_TeamplateThatYouAreTrying, templateName),
                                               ServiceExceptionKind.Error);
                }

                Folder folder = new Folder
                                {
                                    Name = path.Substring(path.LastIndexOf('/') + 1),
                                    Path = path,
                                    Permissions = new ObjectPermissions(),
                                    TagValues = new List<TagValue>(),
                                    Columns = new List<ITagDescriptor>(),
                                    RequestedTags = new List<FileMetatag>()
                                };
                XDocument xmlContent = TemplateDocumentContent(templateLocalPath);
                if (xmlContent != null)
                {
                    XElement rootElement = xmlContent.Elements().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                    string folderPath = path.Substring(path.IndexOf('/') + 1);
                    // A folder that isn't found yields null, which the loaders below accept. The
                    // result then still carries inherited permissions, default group entries and
                    // empty tag, column and requested-tag lists. Unlike Load, no default columns
                    // are substituted.
                    XElement folderElement = GetElementByPath(rootElement, folderPath, TemplateItemType.Folder);

                    await LoadPermissionsAndTagValues(folderElement, folder);

                    XElement propertiesElement = folderElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");
                    folder.Columns = LoadColumns(propertiesElement);
                    folder.RequestedTags = LoadRequestedTags(propertiesElement);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return folder;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads one document of a template. The path is split as in LoadFolder, and its last
        /// segment is matched as a Document element. A document that isn't found still comes back,
        /// with inherited permissions, default group entries and no tag values.
        /// </summary>
        public async Task<Document> LoadDocument(string path)
        {
            string scope = string.Format(ScopePrefix, "LoadDocument");
            if (path == null)
            {
                throw new ArgumentException(nameof(path));
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Load document {path}");
                }

                string templateName = path.Substring(0, path.IndexOf('/'));
                string templatePath = TemplateLocalFileName(templateName);
                if (!this.fileSystemHelper.CheckFile(templatePath).Exists)
                {
                    throw new ServiceException(
                                               string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_TeamplateThatYouAreTrying, templateName),
                                               ServiceExceptionKind.Error);
                }

                Document document = new Document
                                    {
                                        Name = path.Substring(path.LastIndexOf('/') + 1),
                                        Path = path,
                                        Permissions = new ObjectPermissions(),
                                        TagValues = new List<TagValue>()
                                    };
                XDocument xmlContent = TemplateDocumentContent(templatePath);
                if (xmlContent != null)
                {
                    XElement rootElement = xmlContent.Elements().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                    string documentPath = path.Substring(path.IndexOf('/') + 1);
                    XElement documentElement = GetElementByPath(rootElement, documentPath, TemplateItemType.Document);
                    await LoadPermissionsAndTagValues(documentElement, document);

                    string source = documentElement?.Attribute("source")?.Value;
                    // SaveDocument writes this attribute with EncodingHelper.EncodePath, so the
                    // two calls must stay paired; a missing or empty source becomes string.Empty.
                    document.Source = !string.IsNullOrEmpty(source) ? EncodingHelper.DecodePath(source) : string.Empty;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return document;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Creates a new template file on the server, either empty or copied from an existing
        /// template's root, and then checks it out. A ServiceException, such as the one for a name
        /// already in use, propagates to the caller; other exceptions go to HandleException, and
        /// the method then completes without reporting them.
        /// </summary>
        public async Task Create(string name, string baseTemplateName)
        {
            string scope = string.Format(ScopePrefix, "Create");
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope,
                                                      string.IsNullOrEmpty(baseTemplateName) ? $"Create template {name}" : $"Create template {name} based upon {baseTemplateName}");
                }

                string newTemplatePath = TemplateFilePath(name);
                var exist = await this.DocumentAlreadyExists(newTemplatePath);
                if (exist)
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_CannotCreateTemplateWithName, name), ServiceExceptionKind.Error);
                }

                // The default content is an empty TemplateRoot. With a base template, its root
                // element and XML declaration are taken over, so the new template starts with the
                // base's folders, documents, properties and permissions.
                XElement rootElement = new XElement("TemplateRoot");
                XDeclaration declaration = null;
                if (!string.IsNullOrEmpty(baseTemplateName))
                {
                    string baseTemplateFilePath = TemplateLocalFileName(baseTemplateName);
                    // The base template is read from its local file path, not from the server.
                    var baseTemplateXmlContent = TemplateDocumentContent(baseTemplateFilePath);
                    declaration = baseTemplateXmlContent.Declaration;
                    // If the base file has no TemplateRoot, the new template keeps the empty root
                    // created above but still takes over the base's declaration.
                    XElement baseTemplateRootElement = baseTemplateXmlContent.Descendants().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                    if (baseTemplateRootElement != null)
                    {
                        rootElement = baseTemplateRootElement;
                    }
                }

                XDocument xmlContent = declaration != null ? new XDocument(declaration) : new XDocument();
                xmlContent.Add(rootElement);
                DavPath newTemplateDavPath = new DavPath(newTemplatePath);
                var objectDescriptor = new ObjectDescriptor
                                       {
                                           Path = newTemplateDavPath
                                       };
                // The file is written before it is checked out, because the checkout acts on the
                // path this write has just created.
                await this.xmlDocumentHelper.UpdateDocumentContent(xmlContent, objectDescriptor);
                await this.webDavHelper.Client.CheckOut(newTemplateDavPath);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
            }
        }

        /// <summary>
        /// Replaces the template's top-level settings in the local copy: RetroApply, a rebuilt
        /// properties element with tag values, requested tags and columns, and the permissions
        /// block. When CanEditFile returns false, a ServiceException is thrown and rethrown to the
        /// caller; other failures go to HandleException and return null.
        /// </summary>
        public async Task<TemplateResult> Save(Template template)
        {
            string scope = string.Format(ScopePrefix, "Save");
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            // This is the server path checked by CanEditFile, while the edits go to the local file
            // named by TemplateLocalFileName.
            string templatePath = TemplateFilePath(template.Name);
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Save template {template.Name}");
                }

                // Success starts true and is returned unchanged, because no path through Save sets
                // it to false.
                TemplateResult saveResult = new TemplateResult { Success = true };
                if (!await xmlDocumentHelper.CanEditFile(templatePath))
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_FileIsLockedByAnotherUser, templatePath), ServiceExceptionKind.Error);
                }

                string templateLocalPath = TemplateLocalFileName(template.Name);
                XDocument xmlContent = await xmlDocumentHelper.GetLocalXmlContent(templateLocalPath);
                XElement rootElement = xmlContent.Descendants().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                // Without a TemplateRoot nothing is changed, but the document is still written
                // back and Success stays true.
                if (rootElement != null)
                {
                    XNamespace brasaRioNs = "BRASARIO:";

                    if (template.ApplyRetrospectively)
                    {
                        rootElement.SetAttributeValue("RetroApply", "1");
                    }
                    else
                    {
                        // Removes every attribute of the root, not only RetroApply, so no
                        // attribute on TemplateRoot survives a save with the flag off.
                        rootElement.RemoveAttributes();
                    }

                    // The properties element is always rebuilt with all three blocks. An empty
                    // list produces an empty placeholder block rather than leaving the block out.
                    XElement propertiesElement = new XElement("properties");
                    if (template.TagValues?.Any() == true)
                    {
                        // Passing true also writes the folder-meta-tag-order list, which
                        // LoadTagValues later uses to order the loaded values.
                        SaveTagValues(propertiesElement, template.TagValues, true);
                    }
                    else
                    {
                        AddEmptyFolderMetatagOrderProperty(propertiesElement, brasaRioNs);
                    }

                    if (template.RequestedTags?.Any() == true)
                    {
                        SaveFileMetatags(propertiesElement, template.RequestedTags);
                    }
                    else
                    {
                        AddEmptyFileMetatagsProperty(propertiesElement, brasaRioNs);
                    }


                    if (template.Columns?.Any() == true)
                    {
                        SaveColumns(propertiesElement, template.Columns);
                    }
                    else
                    {
                        AddEmptyViewColumnsProperty(propertiesElement, brasaRioNs);
                    }

                    // The old properties element is removed and the new one inserted as the first
                    // child, so it precedes the Collection and Document children.
                    XElement existingPropertiesElement = rootElement.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");
                    existingPropertiesElement?.Remove();

                    rootElement.AddFirst(propertiesElement);

                    // Permissions are removed even when the template's Permissions is null, so a
                    // null clears the stored permissions. SavePermissions appends any new block as
                    // the root's last child.
                    XElement existingPermissionsElement = rootElement.Elements().FirstOrDefault(e => e.Name.LocalName == "permissions");
                    existingPermissionsElement?.Remove();
                    if (template.Permissions != null)
                    {
                        SavePermissions(rootElement, template.Permissions);
                    }
                }

                // The file written is the local copy at templateLocalPath; nothing in this method
                // sends it to the server.
                xmlDocumentHelper.UpdateLocalDocument(xmlContent, templateLocalPath);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return saveResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Discards the checkout of the template's server file. There is no tracing or exception
        /// handling here, so a failing call propagates to the caller. The returned result carries
        /// Success false, the same value SaveFolder and SaveDocument return after they undo a
        /// checkout because a parent is missing.
        /// </summary>
        public async Task<TemplateResult> UndoCheckout(string templateName)
        {
            string templatePath = TemplateFilePath(templateName);
            TemplateResult saveResult = new TemplateResult { Success = true };
            await this.webDavHelper.Client.UndoCheckOut(new DavPath(templatePath));
            saveResult.Success = false;

            return saveResult;
        }

        /// <summary>
        /// Creates or updates a folder inside a template's local copy; folderName is the name to
        /// store, and when it differs from folder.Name the folder is renamed. A missing parent
        /// folder undoes the template's checkout and returns Success false. A lock refusal rethrows
        /// the ServiceException, and other failures go to HandleException and return null.
        /// </summary>
        public async Task<TemplateResult> SaveFolder(Folder folder, string folderName)
        {
            string scope = string.Format(ScopePrefix, "SaveFolder");
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            // Runs before the try, so a folder path without '/' makes Substring throw
            // ArgumentOutOfRangeException straight to the caller.
            string templateName = folder.Path.Substring(0, folder.Path.IndexOf('/'));
            string templatePath = TemplateFilePath(templateName);
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Save template folder {folder.Path}");
                }

                TemplateResult saveResult = new TemplateResult { Success = true };
                if (!await xmlDocumentHelper.CanEditFile(templatePath))
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_FileIsLockedByAnotherUser, templatePath), ServiceExceptionKind.Error);
                }

                string templateLocalPath = TemplateLocalFileName(templateName);
                XDocument xmlContent = await xmlDocumentHelper.GetLocalXmlContent(templateLocalPath);
                // Trims the trailing '/' that tree paths carry; for example,
                // "Invoice/Archive/Old/" gives "Archive/Old".
                string folderPath = folder.Path.Substring(folder.Path.IndexOf('/') + 1);
                if (folderPath.EndsWith("/"))
                {
                    folderPath = folderPath.Remove(folderPath.Length - 1);
                }

                // An existing folder is updated in place. Otherwise a new Collection is attached
                // to its parent, which is the root for a top-level folder such as "Old", or the
                // Collection found for "Archive" in "Archive/Old".
                XElement folderRoot = GetElementByPath(xmlContent.Root, folderPath, TemplateItemType.Folder);
                if (folderRoot == null)
                {
                    XElement parentElement = xmlContent.Root;
                    if (folderPath.Contains('/'))
                    {
                        string parentPath = folderPath.Substring(0, folderPath.LastIndexOf('/'));
                        parentElement = GetElementByPath(xmlContent.Root, parentPath, TemplateItemType.Folder);
                    }

                    folderRoot = new XElement("Collection");
                    folderRoot.SetAttributeValue("name", folder.Name);
                    if (parentElement == null)
                    {
                        // A missing parent ends the save: the checkout of the whole template is
                        // undone and nothing is written.
                        await this.webDavHelper.Client.UndoCheckOut(new DavPath(templatePath));
                        saveResult.Success = false;
                        return saveResult;
                    }

                    parentElement.Add(folderRoot);
                }

                // Sets the stored name to folderName whenever it differs from folder.Name, which
                // renames an existing folder; a Collection just created gets the same treatment.
                folderRoot.SetAttributeValue("name", folder.Name != folderName ? folderName : folder.Name);
                XElement propertiesElement = new XElement("properties");

                XNamespace brasaRioNs = "BRASARIO:";
                if (folder.TagValues?.Any() == true)
                {
                    SaveTagValues(propertiesElement, folder.TagValues, true);
                }
                else
                {
                    AddEmptyFolderMetatagOrderProperty(propertiesElement, brasaRioNs);
                }

                if (folder.RequestedTags?.Any() == true)
                {
                    SaveFileMetatags(propertiesElement, folder.RequestedTags);
                }
                else
                {
                    AddEmptyFileMetatagsProperty(propertiesElement, brasaRioNs);
                }

                if (folder.Columns?.Any() == true)
                {
                    SaveColumns(propertiesElement, folder.Columns);
                }
                else
                {
                    AddEmptyViewColumnsProperty(propertiesElement, brasaRioNs);
                }


                // HasElements guards the removals. Properties is then inserted as the first child
                // and permissions appended as the last, as in Save, so nested folders and
                // documents stay between them.
                if (folderRoot.HasElements)
                {
                    XElement existingPropertiesElement = folderRoot.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");
                    existingPropertiesElement?.Remove();

                    XElement existingPermissionsElement = folderRoot.Elements().FirstOrDefault(e => e.Name.LocalName == "permissions");
                    existingPermissionsElement?.Remove();
                }

                folderRoot.AddFirst(propertiesElement);
                // A null Permissions leaves the folder without a permissions block, which
                // LoadPermissions reads back as inherited.
                if (folder.Permissions != null)
                {
                    SavePermissions(folderRoot, folder.Permissions);
                }

                xmlDocumentHelper.UpdateLocalDocument(xmlContent, templateLocalPath);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return saveResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Creates or updates a document inside a template's local copy and stores documentName as
        /// its name. With isRename false and a different name, a new Document element is added
        /// under the parent and the existing one is kept; with isRename true, the existing element
        /// is renamed. Every exception, including the ServiceException for a locked file, goes to
        /// HandleException, and null is returned.
        /// </summary>
        public async Task<TemplateResult> SaveDocument(Document document, string documentName, bool isRename)
        {
            string scope = string.Format(ScopePrefix, "SaveDocument");
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Runs before the try, so a document path without '/' throws
            // ArgumentOutOfRangeException straight to the caller.
            string templateName = document.Path.Substring(0, document.Path.IndexOf('/'));
            string templatePath = TemplateFilePath(templateName);
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Save template document {document.Path}");
                }

                TemplateResult saveResult = new TemplateResult { Success = true };
                if (!await xmlDocumentHelper.CanEditFile(templatePath))
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_FileIsLockedByAnotherUser, templatePath), ServiceExceptionKind.Error);
                }

                string templateLocalPath = TemplateLocalFileName(templateName);
                XDocument xmlContent = await xmlDocumentHelper.GetLocalXmlContent(templateLocalPath);
                string documentPath = document.Path.Substring(document.Path.IndexOf('/') + 1);
                XElement documentElement = GetElementByPath(xmlContent.Root, documentPath, TemplateItemType.Document);

                // && binds tighter than ||, so a new element is created when nothing is found at
                // the path, or when the name changes without a rename.
                if (documentElement == null || !documentName.Equals(document.Name) && !isRename)
                {
                    XElement parentElement = xmlContent.Root;
                    if (documentPath.Contains('/'))
                    {
                        string parentPath = documentPath.Substring(0, documentPath.LastIndexOf('/'));
                        parentElement = GetElementByPath(xmlContent.Root, parentPath, TemplateItemType.Folder);
                    }

                    documentElement = new XElement("Document");
                    documentElement.SetAttributeValue("name", !documentName.Equals(document.Name) ? documentName : document.Name);
                    // The source is written only when the element is created here; an existing
                    // document keeps its stored source attribute even if document.Source differs.
                    documentElement.SetAttributeValue("source", EncodingHelper.EncodePath(document.Source));

                    if (parentElement == null)
                    {
                        await this.webDavHelper.Client.UndoCheckOut(new DavPath(templatePath));
                        saveResult.Success = false;
                        return saveResult;
                    }

                    parentElement.Add(documentElement);
                }

                // The rename applies only when isRename is set and the name differs; the
                // non-short-circuit & evaluates both sides first.
                if (!documentName.Equals(document.Name) & isRename)
                {
                    documentElement.SetAttributeValue("name", documentName);
                }

                // Documents store only tag values. SaveTagValues gets false, so no
                // folder-meta-tag-order list is written, and no requested-tag or column blocks are
                // added.
                XElement propertiesElement = new XElement("properties", string.Empty);
                if (document.TagValues?.Any() == true)
                {
                    SaveTagValues(propertiesElement, document.TagValues, false);
                }

                if (documentElement.HasElements)
                {
                    XElement existingPropertiesElement = documentElement.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");
                    existingPropertiesElement?.Remove();

                    XElement existingPermissionsElement = documentElement.Elements().FirstOrDefault(e => e.Name.LocalName == "permissions");
                    existingPermissionsElement?.Remove();
                }

                documentElement.AddFirst(propertiesElement);
                if (document.Permissions != null)
                {
                    SavePermissions(documentElement, document.Permissions);
                }

                xmlDocumentHelper.UpdateLocalDocument(xmlContent, templateLocalPath);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return saveResult;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes a whole template when the path has no '/', and otherwise one folder or document
        /// inside it; a trailing '/' selects a folder, matching the paths FormTreeItem builds. For
        /// a whole template, the checkout is undone first, and the server file is deleted and the
        /// local copy removed only if that succeeds. Otherwise Success keeps the value from new
        /// TemplateResult().
        /// </summary>
        public async Task<TemplateResult> Delete(string path)
        {
            string scope = string.Format(ScopePrefix, "Delete");
            // Runs before the try, so a null path throws NullReferenceException straight to the
            // caller.
            bool deleteTemplate = !path.Contains("/");
            string templateName = deleteTemplate ? path : path.Substring(0, path.IndexOf('/'));
            string templateFilePath = TemplateFilePath(templateName);
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Delete template object {path}");
                }

                TemplateResult deleteResult = new TemplateResult();
                if (!await xmlDocumentHelper.CanEditFile(templateFilePath))
                {
                    throw new ServiceException(string.Format(Localizations.Properties.Services.ServicesTerms.Teamplate_Message_FileIsLockedByAnotherUser, templateFilePath), ServiceExceptionKind.Error);
                }

                if (deleteTemplate)
                {
                    var templateFileDavPath = new DavPath(templateFilePath);
                    if ((await this.webDavHelper.Client.UndoCheckOut(templateFileDavPath)).Success)
                    {
                        var result = await this.webDavHelper.Client.Delete(templateFileDavPath);
                        this.fileSystemHelper.RemoveFile(new ObjectDescriptor { Path = templateFileDavPath}, true);
                        // The reported result is the server delete's outcome; the local file is
                        // removed before that outcome is checked.
                        deleteResult.Success = result.Success;
                    }
                }
                else
                {
                    string templateLocalPath = TemplateLocalFileName(templateName);
                    XDocument xmlContent = await xmlDocumentHelper.GetLocalXmlContent(templateLocalPath);
                    XElement rootElement = xmlContent.Elements().FirstOrDefault(e => e.Name.LocalName == "TemplateRoot");
                    // The substring keeps the leading '/'; for example, "Invoice/Archive/Old/"
                    // gives "/Archive/Old/". GetElementByPath drops the empty segments this
                    // produces.
                    XElement element = GetElementByPath(rootElement, path.Substring(path.IndexOf('/')), (path.EndsWith("/") ? TemplateItemType.Folder : TemplateItemType.Document));
                    // A missing element is skipped and the local document is still rewritten, so
                    // Success is true even when nothing was removed.
                    element?.Remove();
                    xmlDocumentHelper.UpdateLocalDocument(xmlContent, templateLocalPath);

                    deleteResult.Success = true;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return deleteResult;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Lists template files on the server that the current user hasn't checked out, as name and
        /// server path pairs. A PROPFIND over the templates collection's children reads each
        /// object's display name and checkout user. An object counts when its display name ends in
        /// "template.xml" and its checked-out-user property differs from the current user's name,
        /// which includes a missing property. A failed search is passed to
        /// ThrowPropertiesFindException.
        /// </summary>
        private async Task<List<NamedObjectDescriptor>> UnavailableDocuments()
        {
            List<NamedObjectDescriptor> unavailable = new List<NamedObjectDescriptor>();
            PropertyFindResult result = await this.webDavHelper.Client.PropertyFind(ObjectDescriptors.Templates.Path, Depth.Children,
                                                                                    new List<PropertyToFind>
                                                                                    {
                                                                                        PropertiesToFind.DisplayName,
                                                                                        PropertiesToFind.CheckedOut,
                                                                                        PropertiesToFind.CheckOutUserName
                                                                                    });
            if (!result.Success)
            {
                ThrowPropertiesFindException(result.ErrorCode, "/BrasaRioConfig/Templates/");
            }

            foreach (FoundObject foundObject in result.FoundObjects)
            {
                // Depth.Children also returns the collection itself, which is skipped.
                if (foundObject.Path != ObjectDescriptors.Templates.Path)
                {
                    string displayName = foundObject.FoundProperties?.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString();
                    if (!string.IsNullOrEmpty(displayName) && displayName.EndsWith("template.xml"))
                    {
                        string checkedOutUserName = foundObject.FoundProperties?.FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString();
                        if (checkedOutUserName != this.context.UserName)
                        {
                            unavailable.Add(new NamedObjectDescriptor
                                            {
                                                Path = foundObject.Path,
                                                Name = displayName.Replace("template.xml", "").TrimEnd('.')
                                            });
                        }
                    }
                }
            }

            return unavailable;
        }

        /// <summary>
        /// Parses a local template file. Malformed XML is swallowed and yields null, which List,
        /// Load, LoadFolder and LoadDocument check for.
        /// </summary>
        private XDocument TemplateDocumentContent(string templateFilePath)
        {
            XDocument xDocument = null;
            using (Stream stream = this.fileSystemHelper.LoadFile(templateFilePath))
            {
                try
                {
                    xDocument = XDocument.Load(stream);
                }
                catch (XmlException)
                {
                }

                stream.Close();
            }

            return xDocument;
        }

        /// <summary>
        /// Adds a tree item for each Collection and Document child of parentElement, recursing into
        /// folders through FormTreeItem. Children stays null when there are none, rather than
        /// becoming an empty list. Documents are added before folders, but the final sort by Name
        /// decides the order.
        /// </summary>
        private void FillChildren(XElement parentElement, TemplateTreeItem treeItem)
        {
            List<XElement> nestedFolderElements = parentElement.Elements().Where(e => e.Name.LocalName == "Collection").ToList();
            List<XElement> nestedDocumentElements = parentElement.Elements().Where(e => e.Name.LocalName == "Document").ToList();
            if (nestedFolderElements.Any() || nestedDocumentElements.Any())
            {
                treeItem.Children = new List<TemplateTreeItem>();
                nestedDocumentElements.ForEach(d =>
                                               {
                                                   TemplateTreeItem childDocument = FormTreeItem(d, treeItem.Path, TemplateItemType.Document);
                                                   treeItem.Children.Add(childDocument);
                                               });

                nestedFolderElements.ForEach(f =>
                                             {
                                                 TemplateTreeItem childDocument = FormTreeItem(f, treeItem.Path, TemplateItemType.Folder);
                                                 treeItem.Children.Add(childDocument);
                                             });
            }

            treeItem.Children?.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Joins the parent path and the name attribute with '/' unless the parent already ends in
        /// one. For example, parent "Invoice" and document "Spec" give "Invoice/Spec", folder
        /// "Archive" gets "Invoice/Archive/", and its child folder "Old" gets
        /// "Invoice/Archive/Old/".
        /// </summary>
        private TemplateTreeItem FormTreeItem(XElement element, string parentPath, TemplateItemType type)
        {
            string elementName = element.Attribute("name")?.Value;
            string path = parentPath.EndsWith("/") ? parentPath + elementName : parentPath + "/" + elementName;
            TemplateTreeItem child = new TemplateTreeItem
                                     {
                                         Name = elementName,
                                         Title = elementName,
                                         Path = path,
                                         Type = type
                                     };
            if (type == TemplateItemType.Folder)
            {
                child.Path += "/";
                FillChildren(element, child);
            }

            return child;
        }

        private string TemplateLocalFileName(string templateName)
        {
            return this.fileSystemHelper.LocalName(ObjectDescriptors.Templates) + templateName + ".template.xml";
        }

        /// <summary>
        /// Server counterpart of TemplateLocalFileName; Create, Save, SaveFolder, SaveDocument,
        /// Delete and UndoCheckout use this form for CanEditFile and the WebDAV calls.
        /// </summary>
        private string TemplateFilePath(string templateName)
        {
            return "/BrasaRioConfig/Templates/" + templateName + ".template.xml";
        }

        /// <summary>
        /// Walks down from rootElement one child per non-empty path segment, matching the name
        /// attribute. The element name is chosen from the position IndexOf reports for the segment:
        /// Collection before the last position, and at the last one Document only when type is
        /// Document. For example, "Archive/Spec" with Document looks for Collection "Archive", then
        /// Document "Spec". Once a step finds nothing, the result stays null.
        /// </summary>
        private XElement GetElementByPath(XElement rootElement, string path, TemplateItemType type)
        {
            var parts = path.Split('/').Where(p => !string.IsNullOrEmpty(p)).ToList();
            XElement lastElement = rootElement;
            foreach (string name in parts)
            {
                string elementName = parts.IndexOf(name) < parts.Count - 1 ? "Collection" : (type == TemplateItemType.Document ? "Document" : "Collection");
                lastElement = lastElement?.Elements().FirstOrDefault(e => e.Name.LocalName == elementName && e.Attribute("name")?.Value == name);
            }

            return lastElement;
        }

        /// <summary>
        /// Permissions are loaded before tag values; both loaders accept a null element.
        /// </summary>
        private async Task LoadPermissionsAndTagValues(XElement objectElement, TemplateObjectBase templateObject)
        {
            templateObject.Permissions = await this.LoadPermissions(objectElement);
            templateObject.TagValues = this.LoadTagValues(objectElement);
        }

        /// <summary>
        /// Reads an element's permissions block. A set entry with principal "*" gives the default
        /// permission, and every other entry gives a group permission. Groups not mentioned are
        /// added at Permission.Default by FillDefaultGroupPermissions, and the list is sorted by
        /// name. A null element or a missing block yields InheritedFromParent plus those default
        /// group entries.
        /// </summary>
        private async Task<ObjectPermissions> LoadPermissions(XElement xmlElement)
        {
            ObjectPermissions permissions = new ObjectPermissions
                           {
                               DefaultPermission = DefaultPermission.InheritedFromParent,
                               GroupPermissions = new List<GroupPermission>()
                           };
            XElement permissionsElement = xmlElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "permissions");
            if (permissionsElement != null)
            {
                // Only the first "*" entry sets the default; all "*" entries are left out of the
                // group list below.
                string defaultPermissionValue = permissionsElement.Elements().FirstOrDefault(e => e.Attribute("principal")?.Value == "*")?.Attribute("permission")?.Value;
                if (defaultPermissionValue != null)
                {
                    this.SetDefaultPermissions(defaultPermissionValue, permissions);
                }
                else
                {
                    permissions.DefaultPermission = DefaultPermission.InheritedFromParent;
                }

                var groupElements = permissionsElement.Elements().Where(e => e.Attribute("principal")?.Value != "*").ToList();
                foreach (XElement element in groupElements)
                {
                    GroupPermission groupPermission = new GroupPermission
                                                      {
                                                          Name = element.Attribute("principal")?.Value
                                                      };
                    // A missing permission attribute passes null, which matches no case and yields
                    // Permission.Default.
                    this.SetGroupPermissions(element.Attribute("permission")?.Value, groupPermission);

                    permissions.GroupPermissions.Add(groupPermission);
                }
            }

            await this.FillDefaultGroupPermissions(permissions);
            permissions.GroupPermissions.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

            return permissions;
        }

        /// <summary>
        /// Maps stored codes to default permissions. "" means no access, so an empty attribute
        /// differs from a missing entry, which keeps InheritedFromParent. DefaultPermissionString
        /// writes the reverse mapping, and NoAccess falls to its default case there and becomes "".
        /// </summary>
        private void SetDefaultPermissions(string defaultPermissionsValue, ObjectPermissions permissions)
        {
            switch (defaultPermissionsValue)
            {
                case "":
                    permissions.DefaultPermission = DefaultPermission.NoAccess;
                    break;
                case "r":
                    permissions.DefaultPermission = DefaultPermission.ReadOnly;
                    break;
                case "rw":
                    permissions.DefaultPermission = DefaultPermission.ReadWrite;
                    break;
                case "rwd":
                    permissions.DefaultPermission = DefaultPermission.ReadWriteDelete;
                    break;
                default:
                    permissions.DefaultPermission = DefaultPermission.InheritedFromParent;
                    break;
            }
        }

        /// <summary>
        /// Group codes are the default codes plus "rwda" for Admin. An unknown code becomes
        /// Permission.Default, which SavePermissions never writes.
        /// </summary>
        private void SetGroupPermissions(string groupPermissionsValue, GroupPermission groupPermission)
        {
            switch (groupPermissionsValue)
            {
                case "":
                    groupPermission.Permissions = Permission.NoAccess;
                    break;
                case "r":
                    groupPermission.Permissions = Permission.ReadOnly;
                    break;
                case "rw":
                    groupPermission.Permissions = Permission.ReadWrite;
                    break;
                case "rwd":
                    groupPermission.Permissions = Permission.ReadWriteDelete;
                    break;
                case "rwda":
                    groupPermission.Permissions = Permission.Admin;
                    break;
                default:
                    groupPermission.Permissions = Permission.Default;
                    break;
            }
        }

        /// <summary>
        /// Gives each non-admin group without an entry a Permission.Default entry, so every
        /// non-admin group appears in the result. Admin groups and the "*" principal are not added,
        /// but stored entries for admin groups are kept. Group names are matched exactly.
        /// </summary>
        private async Task FillDefaultGroupPermissions(ObjectPermissions permissions)
        {
            var groups = await this.usersAndGroupsHelper.AllGroups();
            var nonAdminGroups = groups.Where(g => !g.IsAdmin && g.Name != "*").ToList();
            foreach (var nonAdminGroup in nonAdminGroups)
            {
                if (permissions.GroupPermissions.All(g => g.Name != nonAdminGroup.Name))
                {
                    permissions.GroupPermissions.Add(new GroupPermission
                                                     {
                                                         Name = nonAdminGroup.Name,
                                                         Permissions = Permission.Default
                                                     });
                }
            }
        }


        /// <summary>
        /// Reads the tag values under the element's properties child; every child other than the
        /// three special blocks is a tag value. When a folder-meta-tag-order list exists, the
        /// result follows it: listed ids without a stored value get a TagValue with only Id set,
        /// and stored values not listed are left out. Without the list, values keep document order.
        /// </summary>
        private List<TagValue> LoadTagValues(XElement xmlElement)
        {
            List<TagValue> result = new List<TagValue>();
            // xmlElement may be null here: LoadFolder and LoadDocument call this with the
            // element they looked up by path, which is null when nothing matches.
            XElement propertiesElement = xmlElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "properties");
            if (propertiesElement != null)
            {
                List<XElement> tagElements = propertiesElement.Elements()
                    .Where(e => (e.Name.LocalName != "folder-meta-tag-order") && (e.Name.LocalName != "filemetatags") && (e.Name.LocalName != "viewcolumns"))
                    .ToList();
                XElement folderOrderElement = propertiesElement.Elements().FirstOrDefault(e => e.Name.LocalName == "folder-meta-tag-order");

                List<TagValue> orderedTags = new List<TagValue>();
                foreach (XElement element in tagElements)
                {
                    // The id is rebuilt as the xmlns attribute value plus the local name. For
                    // example, xmlns "BRASARIO:" and element "author" give "BRASARIO:author". An
                    // element without an xmlns attribute yields just its local name.
                    string tagValueId = (element.Attribute("xmlns")?.Value ?? string.Empty) + element.Name.LocalName;
                    TagValue tagValue = new TagValue
                                        {
                                            Id = tagValueId,
                                            Value = element.Value ?? string.Empty
                                        };
                    orderedTags.Add(tagValue);
                }

                if (folderOrderElement != null)
                {
                    List<TagDescriptor> tagsOrder = this.tagValueConverter.GetFolderMetatagsOrder(folderOrderElement.Elements());
                    foreach (TagDescriptor tag in tagsOrder)
                    {
                        // When an id is stored more than once, the first matching value is used.
                        TagValue tagValue = orderedTags.FirstOrDefault(v => v.Id == tag.Id);
                        result.Add(tagValue ?? new TagValue { Id = tag.Id });
                    }
                }
                else
                {
                    result.AddRange(orderedTags);
                }
            }

            return result;
        }

        /// <summary>
        /// Hands the children of the viewcolumns block to GetColumnList. A null element or a
        /// missing block gives an empty list, which Load replaces with defaults and LoadFolder
        /// keeps.
        /// </summary>
        private List<ITagDescriptor> LoadColumns(XElement xmlElement)
        {
            List<ITagDescriptor> result = new List<ITagDescriptor>();
            IEnumerable<XElement> columnElements = xmlElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "viewcolumns")?.Elements();
            if (columnElements != null)
            {
                result = this.tagValueConverter.GetColumnList(columnElements);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as LoadColumns for the filemetatags block, which is handed to
        /// GetFileMetatags; a missing block gives an empty list.
        /// </summary>
        private List<FileMetatag> LoadRequestedTags(XElement xmlElement)
        {
            List<FileMetatag> result = new List<FileMetatag>();
            IEnumerable<XElement> tagsElement = xmlElement?.Elements().FirstOrDefault(e => e.Name.LocalName == "filemetatags")?.Elements();
            if (tagsElement != null)
            {
                result = tagValueConverter.GetFileMetatags(tagsElement);
            }

            return result;
        }

        /// <summary>
        /// Returns false only when the PROPFIND on the path fails with NotFound. Success, or any
        /// other error code, returns true, so Create also refuses a name when the server reports
        /// another error. Depth.CurrentOnly limits the query to the path itself.
        /// </summary>
        private async Task<bool> DocumentAlreadyExists(string documentPath)
        {
            var propertyFindResult = await this.webDavHelper.Client.PropertyFind(new DavPath(documentPath),
                                                                                 Depth.CurrentOnly,
                                                                                 new List<PropertyToFind> { PropertiesToFind.DisplayName });

            var result = propertyFindResult.Success || propertyFindResult.ErrorCode != PropertyFindErrorCode.NotFound;
            return result;
        }

        /// <summary>
        /// Writes each tag value as its own element with proptype "string". When
        /// addFolderMetatagOrder is true, it also appends a folder-meta-tag-order list with
        /// proptype "xml" after the values, holding one property entry per value in list order.
        /// LoadTagValues relies on that list to restore the order.
        /// </summary>
        private void SaveTagValues(XElement propertiesElement, List<TagValue> tagValues, bool addFolderMetatagOrder)
        {
            XElement folderMetatagOrderElement = null;
            XNamespace brasaRioNs = "BRASARIO:";
            if (addFolderMetatagOrder)
            {
                folderMetatagOrderElement = new XElement(brasaRioNs + "folder-meta-tag-order");
                folderMetatagOrderElement.SetAttributeValue("proptype", "xml");
            }

            foreach (TagValue tagValue in tagValues)
            {
                // The id is split at ':' into namespace and local name. For example,
                // "BRASARIO:author" becomes element "author" in namespace "BRASARIO:", while an id
                // with no colon gets an element with no namespace.
                string[] names = tagValue.Id.Split(new [] { ':' });
                string name = names.Length > 1 ? names[1] : tagValue.Id;
                XElement tagValueElement = new XElement(
                                                        (XNamespace)(names.Length > 1 ? names[0] + ":" : string.Empty) + name, tagValue.Value ?? string.Empty);
                tagValueElement.SetAttributeValue("proptype", "string");
                propertiesElement.Add(tagValueElement);

                if (folderMetatagOrderElement != null)
                {
                    XElement propertyElement = new XElement(brasaRioNs + "property", string.Empty);
                    // Order entries write the tag id with ":" replaced by ":/". For example,
                    // "BRASARIO:author" becomes "BRASARIO:/author". Requested tags and columns are
                    // written the same way.
                    propertyElement.SetAttributeValue("tag", tagValue.Id.Replace(":", ":/"));
                    folderMetatagOrderElement.Add(propertyElement);
                }
            }

            if (folderMetatagOrderElement != null)
            {
                propertiesElement.Add(folderMetatagOrderElement);
            }
        }

        /// <summary>
        /// Placeholder written when there are no tag values; LoadTagValues leaves this element out
        /// of the values it reads.
        /// </summary>
        private void AddEmptyFolderMetatagOrderProperty(XElement propertiesElement, XNamespace brasaRioNs)
        {
            propertiesElement.Add(new XElement(brasaRioNs + "folder-meta-tag-order", string.Empty));
        }

        /// <summary>
        /// Writes the requested file tags as filemetatags containing a metataglist of metatag
        /// entries in list order; IsRequired becomes mandatory "yes" or "no".
        /// </summary>
        private void SaveFileMetatags(XElement propertiesElement, List<FileMetatag> requestedTags)
        {
            XNamespace brasaRioNs = "BRASARIO:";
            XElement metatagListElement = new XElement(brasaRioNs + "metataglist");

            foreach (FileMetatag metatag in requestedTags)
            {
                XElement metatagElement = new XElement(brasaRioNs + "metatag", string.Empty);
                metatagElement.SetAttributeValue("mandatory", (metatag.IsRequired ? "yes" : "no"));
                metatagElement.SetAttributeValue("name", metatag.Id.Replace(":", ":/"));
                metatagListElement.Add(metatagElement);
            }

            XElement fileMetatagsElement = new XElement(brasaRioNs + "filemetatags", metatagListElement);
            fileMetatagsElement.SetAttributeValue("proptype", "xml");
            propertiesElement.Add(fileMetatagsElement);
        }

        /// <summary>
        /// Placeholder for no requested tags; it still holds an empty metataglist, so the
        /// filemetatags block keeps its inner list.
        /// </summary>
        private void AddEmptyFileMetatagsProperty(XElement propertiesElement, XNamespace brasaRioNs)
        {
            var element = new XElement(brasaRioNs + "filemetatags", new XElement(brasaRioNs + "metataglist", string.Empty));
            element.SetAttributeValue("proptype", "xml");
            propertiesElement.Add(element);
        }

        /// <summary>
        /// Writes the columns as viewcolumns containing a columnlist, with one property entry per
        /// column in list order.
        /// </summary>
        private void SaveColumns(XElement propertiesElement, List<ITagDescriptor> columns)
        {
            XNamespace brasaRioNs = "BRASARIO:";
            XElement columnListElement = new XElement(brasaRioNs + "columnlist");

            foreach (ITagDescriptor column in columns)
            {
                XElement metatagElement = new XElement(brasaRioNs + "property", string.Empty);
                metatagElement.SetAttributeValue("tag", column.Id.Replace(":", ":/"));
                columnListElement.Add(metatagElement);
            }

            XElement viewColumnsElement = new XElement(brasaRioNs + "viewcolumns", columnListElement);
            viewColumnsElement.SetAttributeValue("proptype", "xml");
            propertiesElement.Add(viewColumnsElement);
        }

        /// <summary>
        /// Placeholder for no columns; it keeps an empty columnlist inside viewcolumns.
        /// </summary>
        private void AddEmptyViewColumnsProperty(XElement propertiesElement, XNamespace brasaRioNs)
        {
            var element = new XElement(brasaRioNs + "viewcolumns", new XElement(brasaRioNs + "columnlist", string.Empty));
            element.SetAttributeValue("proptype", "xml");
            propertiesElement.Add(element);
        }

        /// <summary>
        /// Writes a permissions block only when something differs from the inherited, default
        /// state; otherwise nothing is written, and LoadPermissions reads that back as
        /// InheritedFromParent with default group entries. The default appears as a set with
        /// principal "*", followed by one set per group whose permission isn't Default. The block
        /// is appended as the element's last child.
        /// </summary>
        private void SavePermissions(XElement element, ObjectPermissions permissions)
        {
            if (permissions.DefaultPermission != DefaultPermission.InheritedFromParent ||
                permissions.GroupPermissions.Any(g => g.Permissions != Permission.Default))
            {
                XElement permissionsElement = new XElement("permissions");
                if (permissions.DefaultPermission != DefaultPermission.InheritedFromParent)
                {
                    // NoAccess is written as an empty permission code, which SetDefaultPermissions
                    // reads back as NoAccess.
                    XElement defaultElement = new XElement("set", string.Empty);
                    defaultElement.SetAttributeValue("principal", "*");
                    defaultElement.SetAttributeValue("permission", this.DefaultPermissionString(permissions.DefaultPermission));
                    permissionsElement.Add(defaultElement);
                }

                var groupsWithPermission = permissions.GroupPermissions.Where(g => g.Permissions != Permission.Default).ToList();
                foreach (GroupPermission groupPermission in groupsWithPermission)
                {
                    XElement groupElement = new XElement("set");
                    groupElement.SetAttributeValue("principal", groupPermission.Name);
                    groupElement.SetAttributeValue("permission", this.GroupPermissionString(groupPermission.Permissions));
                    permissionsElement.Add(groupElement);
                }

                element.Add(permissionsElement);
            }
        }

        /// <summary>
        /// InheritedFromParent would also map to the empty string, but SavePermissions never passes
        /// it here.
        /// </summary>
        private string DefaultPermissionString(DefaultPermission defaultPermission)
        {
            string result;
            switch (defaultPermission)
            {
                case DefaultPermission.ReadOnly:
                    result = "r";
                    break;
                case DefaultPermission.ReadWrite:
                    result = "rw";
                    break;
                case DefaultPermission.ReadWriteDelete:
                    result = "rwd";
                    break;
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }

        /// <summary>
        /// NoAccess falls to the default case and is written as "", the code SetGroupPermissions
        /// maps back to NoAccess. Admin is written as "rwda", and Default never reaches this method
        /// because SavePermissions filters it out.
        /// </summary>
        private string GroupPermissionString(Permission groupPermission)
        {
            string result;
            switch (groupPermission)
            {
                case Permission.ReadWriteDelete:
                    result = "rwd";
                    break;
                case Permission.ReadWrite:
                    result = "rw";
                    break;
                case Permission.ReadOnly:
                    result = "r";
                    break;
                case Permission.Admin:
                    result = "rwda";
                    break;
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }
    }
}
