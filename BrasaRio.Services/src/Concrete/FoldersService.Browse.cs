using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


namespace BrasaRio.Services.Concrete
{
  /// <summary>
  /// Service for folders
  /// </summary>
  public partial class FoldersService : BaseService, IFoldersService
  {
    #region Public methods

    /// <summary>
    /// Browses folder by BrowseFolder
    /// </summary>
    /// <param name="criteria">BrowseFolder  that contains all required for browse</param>
    /// <returns>Results as ListView</returns>
    /// <exception cref="ServiceException"> with kind</exception>
    public async Task<ListView> Browse(BrowseCriteria criteria)
    {
      var scope = string.Format(ScopePrefix, "Browse");

      CheckArgumentIsFolder(criteria);

      // With no columns while disconnected the check passes, but criteria.Columns is still read
      // below, so a null list fails there and goes to HandleException.
      if ((null == criteria.Columns) || (0 == criteria.Columns.Count))
      {
        //Columns not passed. if connected - Exception, if not - we will allow to login that would pass columns
        if (webDavHelper.IsConnected)
          throw new Exception("No columns passed!");
      }

      Stopwatch sw = null;
      if (IsTracingEnabled)
        sw = TraceServiceCallStart(scope, string.Format("Browse folder {0}", criteria.Path));

      try
      {
        var allTags = await tagHelper.AllTags();

        var allColumns = new
        {
          allTags,
          requestedColumnIds = criteria.Columns.Select(c => c.Id).ToList(),
          validColumnTags = new List<Tag>()
        };

        // Columns keep the requested order; names with no matching tag are dropped without an
        // error.
        allColumns.requestedColumnIds.ForEach(rc =>
        {
          var t = allColumns.allTags.FirstOrDefault(at => at.Descriptor.Id == rc);
          if (null != t)
            allColumns.validColumnTags.Add(t);
        });

        if (!allColumns.validColumnTags.Any())
          throw new Exception("No valid columns passed!");

        var propertiesToFind = allColumns.validColumnTags.Select(c => new PropertyToFind { Name = c.Descriptor.Name, Namespace = c.Descriptor.Namespace }).ToList();

        // Mandatory properties are added after the requested ones, so every found object can be
        // filled in even when the user did not ask for those columns.
        AddMandatoryProperties(propertiesToFind);

        var findResult = await webDavHelper.Client.PropertyFind(criteria.Path, Depth.Children, propertiesToFind);
        if (!findResult.Success)
          ThrowPropertiesFindException(findResult.ErrorCode, criteria.Path.ToString());

        var listView = new ListView
        {
          Items = new List<ListViewItem>(),
          Columns = allColumns.validColumnTags.Select(t => new Column(t)).ToList()
        };

        var isAdminFolder = false;

        var items = new List<ListViewItem>();

        //Adding return "report" folder
        await context.ShowEveryFolder();
        var showAdminFolders = await context.ShowAdminFolders();

        foreach (var item in findResult.FoundObjects)
        {
          // With Depth.Children the result also holds the browsed folder itself; it gives the list's
          // display name and admin flag and is never added as an item.
          if (item.Path != criteria.Path)
          {
            var displayName = item.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.Name)?.Value?.ToString();
            // Dot-prefixed items are listed only when admin folders are shown; an item with no
            // display name is hidden too unless admin folders are shown.
            if (showAdminFolders || (!string.IsNullOrEmpty(displayName) && !displayName.StartsWith(".")))
            {
              var lvi = GetListViewItem(item, criteria.Columns, allColumns.validColumnTags);
              items.Add(lvi);
            }
          }
          else
          {
            //Parent folder (Metadata)
            listView.DisplayName = item.FoundProperties?.FirstOrDefault(p => p.Name == TagNames.BrasaRio.Name)?.Value?.ToString();
            //Admin folders
            isAdminFolder = item.FoundProperties?.Any(p => p.Name == TagNames.WebDav.IsAdminFolder) ?? false;
          }
        }

        await adminFoldersHelper.SetIsAdminFolder(items, new ExtendedObjectDescriptor { Path = criteria.Path, IsAdminFolder = isAdminFolder });

        // Invalid items stay in the list when preferences are ignored or admin folders are shown.
        if (!(criteria.IgnorePreference) && !showAdminFolders)
          items.RemoveAll(li => li.Type == ObjectType.Invalid);

        listView.Items = items;

        if (IsTracingEnabled)
          TraceServiceCallEnd(sw, scope);

        return listView;
      }
      catch (ServiceException)
      {
        //Rethrow it without modifications
        throw;
      }
      catch (Exception e)
      {
        // The list view is returned only from inside the try block; any other failure goes to
        // HandleException, and null is returned only if that call does not throw.
        HandleException(scope, e);
      }

      return null;
    }

    /// <summary>
    /// Searches for duplicated names in items and returns dictionary (path: unique name). If the item has no duplicates it's unique
    /// </summary>
    /// <param name="items">Items to process</param>
    /// <returns>List of items with duplicated ext and name as dictionary (path: name). For folders error='folder'</returns>
    public async Task<Dictionary<string, string>> FindDuplicatedNames(List<NamedObjectDescriptor> items)
    {
      var result = new Dictionary<string, string>();

      //For each of paths get proper subfolders
      var paths = items.Select(i => i.Parent.Path).Distinct().ToList();

      var findTasks = paths.Select(p => webDavHelper.Client.PropertyFind(p, Depth.Children, new List<PropertyToFind>
      {
        PropertiesToFind.DisplayName
      })).ToList();

      //Wait for all find own tasks
      await Task.WhenAll(findTasks);

      //Check for failures...
      if (findTasks.Any(t => !t.Result.Success))
      {
        throw new ServiceException("Properties for some of the folders: " + string.Join(",", paths) + " are not found", ServiceExceptionKind.Error);
      }
      else
      {
        foreach (var parentPath in paths)
        {
          //Get found display names only for proper patch
          var findResults = findTasks.FirstOrDefault(t => t.Result.FoundObjects[0].Path == parentPath)?.Result.FoundObjects?
            .Where(o => o.Path != parentPath)
            .Select(o =>
            {
              var value = o.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.Name)?.Value;

              // A display name that is missing or not a string counts as an empty name.
              return value == null ? "" : value as string;
            })
            .ToList();

          // A parent with no matching result is checked against an empty list of sibling names.
          FindDuplicatedNamesForItems(items, parentPath, findResults ?? new List<string>(), result);
        }
      }

      return result;
    }

    #endregion Public methods
  }
}
