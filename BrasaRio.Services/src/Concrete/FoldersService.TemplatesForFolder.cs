/*
 * Builds the list of templates offered for a folder by reading the folder's preferred and
 * mandatory template properties over WebDAV and filtering the full template list with them. The
 * property lookup runs first, then AllTemplates supplies the candidates, which are pruned or
 * extended and flagged in place before being returned. Tracing brackets the call when enabled, and
 * errors other than ServiceException go to HandleException.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public partial class FoldersService : BaseService, IFoldersService
    {
        /// <summary>
        /// Returns every template with the folder's rules applied: if the folder names mandatory
        /// templates, only those remain; otherwise a no-templates option is added. The folder's
        /// preferred template is flagged with IsSelected.
        /// </summary>
        public async Task<List<Template>> TemplatesForFolder(ObjectDescriptor parentFolder)
        {
            // Argument validation sits outside the try block, so its failures reach the caller
            // directly instead of passing through HandleException.
            CheckArgumentIsFolder(parentFolder);
            string scope = string.Format(ScopePrefix, "TemplatesForFolder");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Get templates for folder {parentFolder.Path}");
                }

                // Depth.CurrentOnly reads properties of the folder itself, not of its
                // children, so one found object is expected.
                var propertyFindResult = await webDavHelper.Client.PropertyFind(
                    parentFolder.Path, Depth.CurrentOnly,
                    new List<PropertyToFind> { PropertiesToFind.PreferredTemplate, PropertiesToFind.MandatoryTemplate }).ConfigureAwait(false);

                if (!propertyFindResult.Success)
                {
                    ThrowPropertiesFindException(propertyFindResult.ErrorCode, parentFolder.Path.ToString());
                }

                var allTemplates = await AllTemplates().ConfigureAwait(false);
                // The result is matched to the folder by comparing path strings without regard to
                // case; if no found object matches, propertiesForFolder stays null and the else
                // branch below adds the no-templates option.
                var propertiesForFolder =
                    propertyFindResult.FoundObjects.FirstOrDefault(
                        o => string.Equals(o.Path?.ToString(), parentFolder.Path.ToString(), StringComparison.OrdinalIgnoreCase))?.FoundProperties;

                if (propertiesForFolder != null && propertiesForFolder.Any())
                {
                    var mandatoryTemplates = propertiesForFolder.Where(
                        p => p.Namespace == PropertiesToFind.MandatoryTemplate.Namespace
                             && p.Name == PropertiesToFind.MandatoryTemplate.Name)?.ToList() ?? new List<PropertyFound>();

                    // A folder may carry several mandatory-template properties; a template
                    // survives if its DisplayName equals any of their values ignoring case, e.g.
                    // values Memo and Letter keep only templates named memo or LETTER and drop the
                    // rest.
                    if (mandatoryTemplates.Any())
                    {
                        allTemplates.RemoveAll(
                            t => !mandatoryTemplates.Any(
                                m => string.Equals(t.DisplayName, m.Value.ToString(), StringComparison.OrdinalIgnoreCase)));
                    }
                    else
                    {
                        // Properties exist but none is mandatory, so every template stays and the
                        // no-templates option is offered as well.
                        InsertNoTemplatesOption(allTemplates);
                    }

                    // Only the first preferred-template property is used; a missing or empty value
                    // leaves every IsSelected flag as AllTemplates set it.
                    var preferredTemplate =
                        propertiesForFolder.FirstOrDefault(
                            p => p.Namespace == PropertiesToFind.PreferredTemplate.Namespace
                                 && p.Name == PropertiesToFind.PreferredTemplate.Name)
                            ?.Value?.ToString();
                    if (!string.IsNullOrEmpty(preferredTemplate))
                    {
                        // |= only ever sets the flag, so a template already marked selected keeps
                        // the mark.
                        allTemplates.ForEach(t => { t.IsSelected |= string.Equals(t.DisplayName, preferredTemplate, StringComparison.OrdinalIgnoreCase); });
                    }
                }
                else
                {
                    InsertNoTemplatesOption(allTemplates);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return allTemplates;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                // Reached only if HandleException returns instead of throwing; the caller then
                // gets null rather than a list.
                return null;
            }
        }
    }
}
