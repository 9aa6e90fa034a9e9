/*
 * Lists the version history of a document as a ListView by requesting a WebDAV version tree with
 * the properties named by the requested columns. The caller's column list is adjusted first, then
 * turned into properties to fetch; FoundObjectParseHelper resolves the column tags, fills rows
 * from the version tree and finally fills the column headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Serilog;

namespace BrasaRio.Services.Concrete
{
    public class HistoryService : BaseService, IHistoryService
    {
        private const string ScopePrefix = "HistoryService.{0}";
        private readonly WebDavHelper webDavHelper;
        private readonly FoundObjectParseHelper foundObjectParseHelper;

        public HistoryService(WebDavHelper webDavHelper, FoundObjectParseHelper foundObjectParseHelper, IContext context, ILogger logger) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.foundObjectParseHelper = foundObjectParseHelper;
        }

        public async Task<ListView> List(BrowseCriteria browseCriteria)
        {
            // These checks run before the try block, so both exceptions reach the caller directly
            // rather than through HandleException.
            if (browseCriteria == null)
            {
                throw new ArgumentNullException(nameof(browseCriteria));
            }

            if (browseCriteria.Type != ObjectType.Document)
            {
                throw new Exception("Method should be called for documents only!");
            }

            string scope = string.Format(ScopePrefix, nameof(List));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"List versions for {browseCriteria.Path}");
                }

                var history = new ListView
                {
                    Columns = new List<Column>(),
                    Items = new List<ListViewItem>()
                };

                // FormColumns edits browseCriteria.Columns in place, and it has to run before the
                // properties are built so that the version-name column is also requested from the
                // server.
                FormColumns(browseCriteria.Columns);

                var propertiesToFind = browseCriteria.Columns.Select(
                    c => new PropertyToFind
                    {
                        Name = c.Name,
                        Namespace = c.Namespace
                    }).ToList();

                AddMandatoryProperties(propertiesToFind);

                var versionResult = await this.webDavHelper.Client.VersionTree(browseCriteria.Path, propertiesToFind, null).ConfigureAwait(false);

                var columns = await foundObjectParseHelper.GetColumnTags(browseCriteria.Columns).ConfigureAwait(false);

                // When the version tree request fails, no rows are loaded but the columns still
                // are, so the caller gets an empty list with headers rather than an error.
                if (versionResult.Success)
                {
                    foundObjectParseHelper.LoadItems(versionResult.FoundObjects, columns, history);
                }

                foundObjectParseHelper.LoadColumns(columns, history);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return history;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                // Reached only if HandleException returns without throwing.
                return null;
            }
        }

        private void AddMandatoryProperties(List<PropertyToFind> properties)
        {
            if (properties.All(p => p.Name != "version-name" && p.Namespace != "DAV:"))
            {
                properties.Add(PropertiesToFind.VersionNumber);
            }
        }

        /// <summary>
        /// Drops the display-name column and puts version-name first unless already present; e.g.
        /// columns [displayname, creator] become [version-name, creator].
        /// </summary>
        private void FormColumns(List<ITagDescriptor> columns)
        {
            columns.RemoveAll(c => c.Id == "DAV:displayname");

            if (columns.All(c => c.Id != "DAV:version-name"))
            {
                // Index 0 makes the version name the leftmost column.
                columns.Insert(0, new TagDescriptor { Name = "version-name", Namespace = "DAV:" });
            }
        }
    }
}
