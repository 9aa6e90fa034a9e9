/*
 * Reads and writes WebDAV access rights for a path, translating between the WebDAV client's
 * flag-based group entries and the service's ObjectPermissions model. GetPermissions fetches the
 * entries and treats the group named "*" as the default rule. It maps every other group to a
 * single Permission level, with flag precedence deciding which level wins. SetPermissions reads
 * the current state through GetPermissions and builds a list holding only new or changed groups,
 * plus the "*" rule if the default changed. That list is sent in one call, and only when it is not
 * empty.
 */
namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Abstracts;
    using Exceptions;
    using Internal;
    using Models.Permissions;
    using WebDavClient.Models;
    using WebDavClient.Models.ErrorCodes;
    using DefaultPermission = Models.Permissions.DefaultPermission;
    using GroupPermission = Models.Permissions.GroupPermission;
    using Permission = Models.Permissions.Permission;

    public class PermissionsService : BaseService, IPermissionsService
    {
        /// <summary>
        /// Formatted with the method name to give each trace and error scope, e.g.
        /// "PermissionsService.GetPermissions".
        /// </summary>
        private const string ScopePrefix = "PermissionsService.{0}";

        /// <summary>
        /// The group name WebDAV uses for the default rule: on read it is split off into
        /// DefaultPermission, and on write it is sent back under this name when the default
        /// changes.
        /// </summary>
        private const string DefaultPrivilegesName = "*";

        private readonly WebDavHelper webDavHelper;

        public PermissionsService(WebDavHelper webDavHelper, IContext context, Serilog.ILogger logger) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
        }

        /// <inheritdoc />
        /// <exception cref="ServiceException">In case of webDav client errors</exception>
        public async Task<ObjectPermissions> GetPermissions(string path)
        {
            // A ServiceException from the failed call below passes through unchanged; any other
            // exception goes to HandleException, and null is returned only if that call comes back
            // without throwing.
            var scope = string.Format(ScopePrefix, nameof(this.GetPermissions));

            try
            {
                Stopwatch stopwatch = null;
                if (this.IsTracingEnabled)
                {
                    stopwatch = this.TraceServiceCallStart(scope, "Get permissions for '" + path + "'");
                }

                // Starts from NoAccess with an empty group list, so a server answer without a "*"
                // entry leaves the default at NoAccess and an empty answer yields an object with
                // no groups.
                var groupPermissions = new ObjectPermissions { Path = path, DefaultPermission = DefaultPermission.NoAccess, GroupPermissions = new List<GroupPermission>() };

                var permissions = await this.webDavHelper.Client.GetPermissions(new DavPath(path));
                if (!permissions.Success)
                {
                    throw new ServiceException("Error on getting permissions for " + path, ServiceExceptionKind.GeneralWebDavError);
                }

                // Entries are handled in server order, so if "*" appeared twice the later entry
                // would set the default.
                permissions.GroupPermissions.ForEach(p =>
                {
                    if (p.GroupName == DefaultPrivilegesName)
                    {
                        groupPermissions.DefaultPermission = this.GetDefaultPermission(p.Permissions);
                    }
                    else
                    {
                        // IsAdmin is copied from the server entry as it is, separately from the
                        // Permission level derived from the flags.
                        var groupPermission = new GroupPermission { Name = p.GroupName, IsAdmin = p.IsAdmin };
                        this.SetPermission(p.Permissions, groupPermission);
                        groupPermissions.GroupPermissions.Add(groupPermission);
                    }
                });

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }

                return groupPermissions;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this.HandleException(scope, exception);

                return null;
            }
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">path and newPermissions cannot be null</exception>
        /// <exception cref="ServiceException">In case of webDav client errors</exception>
        public async Task SetPermissions(ObjectPermissions newPermissions)
        {
            // Both checks run before any server call and outside the try block, so null input
            // surfaces as ArgumentNullException rather than going through HandleException.
            if (newPermissions == null)
            {
                throw new ArgumentNullException(nameof(newPermissions));
            }

            if (newPermissions.Path == null)
            {
                throw new ArgumentNullException(nameof(newPermissions.Path));
            }

            var scope = string.Format(ScopePrefix, nameof(this.SetPermissions));

            try
            {
                Stopwatch stopwatch = null;
                if (this.IsTracingEnabled)
                {
                    stopwatch = this.TraceServiceCallStart(scope, "Set permissions for '" + newPermissions.Path + "'");
                }

                // One full read precedes the write, so a call where nothing changed costs a single
                // server request and a call with changes costs two.
                var currentPermissions = await this.GetPermissions(newPermissions.Path);

                var webDbPermissions = new List<WebDavClient.Models.GroupPermission>();
                // Group entries are collected before the default rule, so a "*" entry, when
                // present, is last in the list sent.
                this.MapChangedGroupPermissions(newPermissions.GroupPermissions, currentPermissions.GroupPermissions, webDbPermissions);
                this.MapDefaultPermissions(newPermissions.DefaultPermission, currentPermissions.DefaultPermission, webDbPermissions);

                await this.SetNewPermissions(webDbPermissions, newPermissions.Path);

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this.HandleException(scope, exception);
            }
        }

        /// <summary>
        /// Matches by group name and compares only the mapped Permission level, so a group with an
        /// unchanged level is skipped even if its IsAdmin differs, and groups missing from the new
        /// list produce no entry. E.g. current {A: ReadOnly, B: Admin} and new {A: ReadWrite, C:
        /// ReadOnly} yield entries for A and C only.
        /// </summary>
        private void MapChangedGroupPermissions(List<GroupPermission> newGroupPermissions, List<GroupPermission> currentGroupPermissions, List<WebDavClient.Models.GroupPermission> permissionsToSet)
        {
            foreach (var newPermission in newGroupPermissions)
            {
                var currentPermission = currentGroupPermissions.FirstOrDefault(p => p.Name == newPermission.Name);
                if ((currentPermission == null) || (currentPermission.Permissions != newPermission.Permissions))
                {
                    var permissionToSet = new WebDavClient.Models.GroupPermission { GroupName = newPermission.Name, IsAdmin = newPermission.IsAdmin };
                    this.SetWebDavPermission(newPermission, permissionToSet);
                    permissionsToSet.Add(permissionToSet);
                }
            }
        }

        /// <summary>
        /// E.g. ReadOnly to ReadOnly adds nothing, while ReadOnly to ReadWrite adds a "*" entry
        /// with Read | Write.
        /// </summary>
        private void MapDefaultPermissions(DefaultPermission newDefaultPermission, DefaultPermission currentDefaultPermission, List<WebDavClient.Models.GroupPermission> permissionsToSet)
        {
            if (newDefaultPermission != currentDefaultPermission)
            {
                permissionsToSet.Add(this.GetDWebDavDefaultPermission(newDefaultPermission));
            }
        }

        /// <summary>
        /// An empty list means nothing changed, so no request is sent; a failed result raises a
        /// plain Exception, which SetPermissions routes to HandleException rather than rethrowing
        /// directly.
        /// </summary>
        private async Task SetNewPermissions(List<WebDavClient.Models.GroupPermission> permissionsToSet, string path)
        {
            if (permissionsToSet.Any())
            {
                var result = await this.webDavHelper.Client.SetPermissions(new DavPath(path), permissionsToSet);
                if (!result.Success)
                {
                    throw new Exception("Could not set permissions for " + path);
                }
            }
        }

        /// <summary>
        /// Checks run from broadest to narrowest and the first match wins, so Inherited outranks
        /// every other flag and Delete outranks Write and Read.
        /// </summary>
        private DefaultPermission GetDefaultPermission(Permissions permissions)
        {
            // No branch checks Administer, so Administer alone also ends as NoAccess here.
            var returnValue = DefaultPermission.NoAccess;
            // For example Read | Write | Delete gives ReadWriteDelete, Read | Write gives
            // ReadWrite, and 0 stays NoAccess.
            if (permissions.HasFlag(Permissions.Inherited))
            {
                returnValue = DefaultPermission.InheritedFromParent;
            }
            else if (permissions.HasFlag(Permissions.Delete))
            {
                returnValue = DefaultPermission.ReadWriteDelete;
            }
            else if (permissions.HasFlag(Permissions.Write))
            {
                returnValue = DefaultPermission.ReadWrite;
            }
            else if (permissions.HasFlag(Permissions.Read))
            {
                returnValue = DefaultPermission.ReadOnly;
            }

            return returnValue;
        }

        /// <summary>
        /// Same precedence as GetDefaultPermission with Administer inserted after Inherited, so
        /// Administer together with Delete still maps to Admin.
        /// </summary>
        private void SetPermission(Permissions permissions, GroupPermission groupPermission)
        {
            // Reset first so flags that match no branch leave the group at NoAccess instead of any
            // earlier value.
            groupPermission.Permissions = Permission.NoAccess;
            if (permissions.HasFlag(Permissions.Inherited))
            {
                groupPermission.Permissions = Permission.Default;
            }
            else if (permissions.HasFlag(Permissions.Administer))
            {
                groupPermission.Permissions = Permission.Admin;
            }
            else if (permissions.HasFlag(Permissions.Delete))
            {
                groupPermission.Permissions = Permission.ReadWriteDelete;
            }
            else if (permissions.HasFlag(Permissions.Write))
            {
                groupPermission.Permissions = Permission.ReadWrite;
            }
            else if (permissions.HasFlag(Permissions.Read))
            {
                groupPermission.Permissions = Permission.ReadOnly;
            }
        }

        /// <summary>
        /// Turns a Permission level back into flags. NoAccess matches no branch, so the new object
        /// keeps the Permissions value it was created with. Round trip example: Admin becomes Read
        /// | Write | Delete | Administer, which SetPermission reads back as Admin.
        /// </summary>
        private void SetWebDavPermission(GroupPermission newPermission, WebDavClient.Models.GroupPermission permissionToSet)
        {
            if (newPermission.Permissions == Permission.Default)
            {
                // Uses OR on the fresh object's Permissions, so this adds Inherited to whatever that
                // object starts with; the later branches assign outright.
                permissionToSet.Permissions |= Permissions.Inherited;
            }

            if (newPermission.Permissions == Permission.Admin)
            {
                permissionToSet.Permissions = Permissions.Read | Permissions.Write | Permissions.Delete | Permissions.Administer;
            }

            if (newPermission.Permissions == Permission.ReadWriteDelete)
            {
                permissionToSet.Permissions = Permissions.Read | Permissions.Write | Permissions.Delete;
            }

            if (newPermission.Permissions == Permission.ReadWrite)
            {
                permissionToSet.Permissions = Permissions.Read | Permissions.Write;
            }

            if (newPermission.Permissions == Permission.ReadOnly)
            {
                permissionToSet.Permissions = Permissions.Read;
            }
        }

        private WebDavClient.Models.GroupPermission GetDWebDavDefaultPermission(DefaultPermission defaultPermission)
        {
            // The default entry always goes out with IsAdmin false; the default case covers
            // NoAccess and any other value by sending NoAccess, and each branch is the inverse of
            // GetDefaultPermission, e.g. ReadWrite is sent as Read | Write and read back as
            // ReadWrite.
            var returnValue = new WebDavClient.Models.GroupPermission { GroupName = DefaultPrivilegesName, IsAdmin = false };
            switch (defaultPermission)
            {
                case DefaultPermission.InheritedFromParent:
                    returnValue.Permissions = Permissions.Inherited;
                    break;

                case DefaultPermission.ReadOnly:
                    returnValue.Permissions = Permissions.Read;
                    break;

                case DefaultPermission.ReadWrite:
                    returnValue.Permissions = Permissions.Read | Permissions.Write;
                    break;

                case DefaultPermission.ReadWriteDelete:
                    returnValue.Permissions = Permissions.Read | Permissions.Write | Permissions.Delete;
                    break;

                default:
                    returnValue.Permissions = Permissions.NoAccess;
                    break;
            }

            return returnValue;
        }
    }
}
