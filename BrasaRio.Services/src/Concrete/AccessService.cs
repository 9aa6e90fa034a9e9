/*
 * Decides whether the current user may reach a stored object by querying WebDAV properties of the
 * folder that holds it: a document is checked through its parent's path, any other object through
 * its own. HasAccessTo maps the privilege set through the tag value converter. CanOpen combines
 * the display name and admin-folder marker with the context's show settings and the admin folders
 * helper. The two methods share no state.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public class AccessService : IAccessService
    {
        private readonly WebDavHelper webDavHelper;
        private readonly TagValueConverter tagValueConverter;
        private readonly IContext context;
        private readonly ICacheHelper cacheHelper;
        private readonly AdminFoldersHelper adminFoldersHelper;

        public AccessService(WebDavHelper webDavHelper, TagValueConverter tagValueConverter, IContext context, ICacheHelper cacheHelper, AdminFoldersHelper adminFoldersHelper)
        {
            this.webDavHelper = webDavHelper;
            this.tagValueConverter = tagValueConverter;
            this.context = context;
            this.cacheHelper = cacheHelper;
            this.adminFoldersHelper = adminFoldersHelper;
        }

        /// <summary>
        /// Checks whether the current user has any privileges on the object's folder
        /// </summary>
        public async Task<bool> HasAccessTo(ObjectDescriptor objectToCheck)
        {
            if (objectToCheck == null)
            {
                throw new ArgumentNullException(nameof(objectToCheck));
            }

            var path = objectToCheck.Type == ObjectType.Document ? objectToCheck.Parent.Path : objectToCheck.Path;
            // Depth.CurrentOnly asks only about the folder itself, so the privileges are read from
            // the first found object's first property. Exceptions from this call are not caught
            // and reach the caller.
            var result = await webDavHelper.Client.PropertyFind(path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.CurrentUserPrivelege });

            // A successful response with no privilege value still counts as access; only a failed
            // request or a converted NoAccess gives false.
            var hasAccess = result.Success;
            if (result.Success)
            {
                var privileges = result.FoundObjects?.FirstOrDefault()?.FoundProperties?.FirstOrDefault()?.Value;
                if (privileges != null)
                {
                    hasAccess = tagValueConverter.GetPermissions(privileges) != Models.Permissions.Permission.NoAccess;
                }
            }

            return hasAccess;
        }

        /// <summary>
        /// Checks whether the object's folder may be opened by the current user
        /// </summary>
        public async Task<bool> CanOpen(ObjectDescriptor objectToOpen)
        {
            if (objectToOpen == null)
            {
                throw new ArgumentNullException(nameof(objectToOpen));
            }

            var path = objectToOpen.Type != ObjectType.Document ? objectToOpen.Path : objectToOpen.Parent.Path;

            try
            {
                var result = await webDavHelper.Client.PropertyFind(path, Depth.CurrentOnly, new List<PropertyToFind>
                {
                    PropertiesToFind.DisplayName,
                    PropertiesToFind.AdminFolder
                });

                if (!result.Success)
                {
                    return false;
                }

                var displayName = result.FoundObjects?.FirstOrDefault()?.FoundProperties?
                    .FirstOrDefault(p => p.Id == DetailsProperties.DisplayNameId)?.Value?.ToString();
                // Only the presence of the admin-folder property is tested, not its value.
                var isAdminFolder = result.FoundObjects?.FirstOrDefault()?.FoundProperties?
                    .Any(p => p.Id == "BRASARIO:admin-folder") ?? false;

                // When admin folders are shown, the helper is never called; otherwise it decides
                // from the path and the marker found above.
                var canOpen = await context.ShowAdminFolders()
                    || !await adminFoldersHelper.FolderIsAdmin(new ExtendedObjectDescriptor { Path = path, IsAdminFolder = isAdminFolder });

                if (canOpen)
                {
                    // Second gate: unless every folder is shown, a folder whose display name is
                    // missing, empty or starts with a dot, such as ".views", cannot be opened.
                    canOpen = await context.ShowEveryFolder()
                        || (!string.IsNullOrEmpty(displayName) && !displayName.StartsWith("."));
                }

                return canOpen;
            }
            catch (Exception)
            {
                // Any failure in the lookup or in the context checks is reported as not openable
                // rather than thrown.
                return false;
            }
        }
    }
}
