/*
 * Manages users and groups on a WebDAV server through webDavHelper.Client and maps the server's
 * records to and from the service's User and Group models. Most methods first load the full
 * user-and-group list with UsersAndGroups(), check or compare against it, then send create, modify
 * or delete calls in a fixed order. Any result whose Success is false becomes a ServiceException
 * with a localized message. After each save, delete or reset succeeds, usersAndGroupsHelper's
 * cache is cleared so later reads fetch fresh data. Most methods share one pattern: an optional
 * trace stopwatch, ServiceException rethrown unchanged, and every other exception passed to
 * HandleException from BaseService; AllUsers and AllGroups skip this pattern.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.UsersAndGroups;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using LocalizationTerms = BrasaRio.Localizations.Properties.Services.ServicesTerms;
using User = BrasaRio.Services.Models.UsersAndGroups.User;
using WebDavUser = BrasaRio.WebDavClient.Models.Administration.Users.User;

namespace BrasaRio.Services.Concrete.Administration
{
	/// <summary>
	/// User and group services
	/// </summary>
	public class UsersAndGroupsService : BaseService, IUsersAndGroupsService
	{
		/// <summary>
		/// Formatted with the method name into a scope such as
		/// "Administration.UsersAndGroupsService.SaveGroup", which is used for both tracing and
		/// HandleException.
		/// </summary>
		private const string ScopePrefix = "Administration.UsersAndGroupsService.{0}";
		private readonly UsersAndGroupsHelper usersAndGroupsHelper;
		private readonly WebDavHelper webDavHelper;

		/// <summary>
		/// Constructor
		/// </summary>
		public UsersAndGroupsService(WebDavHelper webDavHelper, IContext context, ILogger logger, UsersAndGroupsHelper usersAndGroupsHelper) : base(context, logger)
		{
			this.webDavHelper = webDavHelper;
			this.usersAndGroupsHelper = usersAndGroupsHelper;
		}

		/// <summary>
		/// Save or update group
		/// </summary>
		public async Task SaveGroup(Group group)
		{
			// Checked outside the try block, so the ArgumentNullException reaches the caller
			// directly instead of going through HandleException.
			if (group == null) throw new ArgumentNullException(nameof(group));

			var scope = string.Format(ScopePrefix, "SaveGroup");

			try
			{
				// Stays null when tracing is off; TraceServiceCallEnd is only called under the
				// same IsTracingEnabled check.
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Saving user group {group.Name}");

				// One snapshot of all users and groups serves both the duplicate-name check on
				// create and the membership comparison on update.
				var list = await webDavHelper.Client.UsersAndGroups();
				if (!list.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroup, group.Name), ServiceExceptionKind.GeneralWebDavError);

				// A null or empty Id means a new group; any other Id takes the update branch,
				// which only changes memberships and never renames the group.
				if (string.IsNullOrEmpty(group.Id))
				{
					// Create a new group

					var baseGroup = string.Empty;

					if (list.Groups != null)
					{
						// The "*" entry is left out of both the duplicate check and the parent
						// choice. The duplicate test ignores case, so saving "sales" fails when
						// "Sales" exists.
						var groups = list.Groups.Where(g => g.Name != "*").ToList();
						if (groups.Any(g => g.Name.ToLower() == group.Name.ToLower())) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_GroupAlreadyExists, group.Name), ServiceExceptionKind.Error);

						// The new group is based on the first protected, non-admin group in server
						// order. If no such group exists, or list.Groups is null, an empty base
						// name is sent.
						var parentGroup = groups.FirstOrDefault(g => g.IsProtected && !g.IsAdmin);
						if (parentGroup != null) baseGroup = parentGroup.Name;
					}

					var result = await webDavHelper.Client.CreateUserGroup(group.Name, baseGroup);
					if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroup, group), ServiceExceptionKind.GeneralWebDavError);

                    // Each listed user gets the new group through a separate call. If one call
                    // fails, the exception stops the loop; the group and earlier users stay
                    // changed, and the cache is not cleared.
                    if (group.Users != null)
                    {
                        var groupsToAdd = new List<string> {group.Name};

                        foreach (var user in group.Users)
                        {
                            var result1 = await webDavHelper.Client.ModifyUserGroups(user.Login, groupsToAdd, null);
                            if (!result1.Success)
                                throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user), ServiceExceptionKind.GeneralWebDavError);
                        }
                    }
                }
				else
				{
					// Update group

					if (list.Users != null)
					{
						// Walks every user on the server, not group.Users, matching logins by
						// exact case. Users in group.Users who are missing from the server are
						// never touched.
						foreach (var user in list.Users)
						{
							if (group.Users.Any(u => u.Login == user.Login))
							{
								// User is part of this group
								if (!user.Groups.Contains(group.Name))
								{
									var result1 = await webDavHelper.Client.ModifyUserGroups(user.Login, new List<string> {group.Name}, null);
									if (!result1.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user), ServiceExceptionKind.GeneralWebDavError);
								}
							}
							else
							{
								// User not in group
								if (user.Groups.Contains(group.Name)) // Has the group granted?
								{
									// A user whose only group is this one cannot be taken out of
									// it. The throw happens before any call for that user, but
									// users handled earlier in the loop are already changed.
									if (user.Groups.Count == 1) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_UserShouldBeAssignedToAtLeastOneGroup, user.Login), ServiceExceptionKind.Error);

									var result1 = await webDavHelper.Client.ModifyUserGroups(user.Login, null, new List<string> {group.Name});
									if (!result1.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user), ServiceExceptionKind.GeneralWebDavError);
								}
							}
						}
					}
				}

				// Placed after every server call has succeeded, so a failure part-way through
				// leaves the cache as it was.
				usersAndGroupsHelper.ClearCache();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				// SaveGroup is the only method here that also passes ValidationException through
				// unchanged; in the others it goes to HandleException.
				throw;
			}
			catch (ValidationException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// What HandleException does with the exception is defined in BaseService.
				HandleException(scope, exception);
			}
		}

		/// <summary>
		/// Save or update user
		/// </summary>
		public async Task SaveUser(User user)
		{
			if (user == null) throw new ArgumentNullException(nameof(user));

			var scope = string.Format(ScopePrefix, "SaveUser");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Saving user {user.Login}");

                // At least one group is required. This is checked before any server call, so
                // nothing is sent when the list is empty.
                if ((user.ListGroups == null) || (user.ListGroups.Count == 0))
                {
                    throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user.Login), ServiceExceptionKind.Error);
                }

				var list = await webDavHelper.Client.UsersAndGroups();
				if (!list.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveUser, user.Login), ServiceExceptionKind.GeneralWebDavError);

                // Built once and shared by the create and update paths. Level is cast between the
                // two enums by numeric value, and IsNamed is true only for NamedUser.
                var userInformation = new UserInformation
                {
                    AllowSharing = user.IsAllowSharing,
                    Inactive = user.IsInactive,
                    Email = user.Email,
                    FullName = user.RealName,
                    Password = user.Password,
                    TotpSecret = user.TotpSecret,
                    TotpEnabled = user.TotpEnabled,
                    Level = (Level)user.Level,
                    Restrictions = user.Restrictions,
                    IsNamed = user.Licenced == LicencedType.NamedUser,
                };  

                // Authentication is only set for NameAndPasswordOnly; every other choice leaves
                // UserInformation's default in place.
                if (user.Authentication==AuthenticationType.NameAndPasswordOnly)
                {
                    userInformation.Authentication = Authentication.NameAndPasswordOnly;
                }

				// A null or empty Id means a new user. LoadUser sets Id to the login, so a loaded
				// user takes the update path.
				if (string.IsNullOrEmpty(user.Id))
				{
					// Create new user

					var group = string.Empty;

					if (list.Users != null)
					{
						var users = list.Users.ToList();
						// Duplicate logins are rejected ignoring case, the same way as group names
						// in SaveGroup.
						if (users.Any(u => u.Login.ToLower() == user.Login.ToLower())) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_UserAlreadyExists, user.Login), ServiceExceptionKind.Error);
						// The first listed group is passed to CreateUser. If list.Users is null,
						// this line is skipped and the user is created with an empty group name.
						if (user.ListGroups != null) group = user.ListGroups.FirstOrDefault();
					}

                    userInformation.Login = user.Login;

                    var result = await webDavHelper.Client.CreateUser(group,userInformation);
					if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveUser, user.Login), ServiceExceptionKind.GeneralWebDavError);

					if (user.ListGroups != null)
					{
						// After creation the full ListGroups is added, including the first group
						// that was already passed to CreateUser.
						var result1 = await webDavHelper.Client.ModifyUserGroups(user.Login, user.ListGroups, null);
						if (!result1.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user.Login), ServiceExceptionKind.GeneralWebDavError);
					}
				}
				else
				{
					// Update

					var addGroups = (List<string>)null;
					var removeGroups = (List<string>)null;

					if (list.Users != null)
					{
						// The server record is matched by exact login, while ModifyUser below is
						// addressed by user.Id.
						var toUpdate = list.Users.ToList().FirstOrDefault(u => u.Login == user.Login);
						if (toUpdate != null)
						{
                            userInformation.Login = toUpdate.Login;

							// Set difference example: server groups {A, B} and requested {B, C}
							// give addGroups {C} and removeGroups {A}. Each list stays null when
							// it has nothing to change.
							foreach (var grp in user.ListGroups)
							{
								if (!toUpdate.Groups.Contains(grp))
								{
									if (addGroups == null) addGroups = new List<string>();
									addGroups.Add(grp);
								}
							}
							foreach (var grp in toUpdate.Groups)
							{
								if (!user.ListGroups.Contains(grp))
								{
									if (removeGroups == null) removeGroups = new List<string>();
									removeGroups.Add(grp);
								}
							}
						}
						else
						{
							// An update for a login the server does not have fails before anything
							// is modified.
							throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotFindUser, user.Login), ServiceExceptionKind.Error);
						}
					}

					// If list.Users was null, this still runs, but with no Login set and no group
					// changes worked out.
					var result = await webDavHelper.Client.ModifyUser(user.Id, userInformation);
					if (!result.Success)
						throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveUser, user.Login), ServiceExceptionKind.GeneralWebDavError);

					// Group changes are sent only after the user record is saved, and only when at
					// least one group is added or removed.
					if ((addGroups != null) || (removeGroups != null))
					{
						var result1 = await webDavHelper.Client.ModifyUserGroups(user.Login, addGroups, removeGroups);
						if (!result1.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSaveGroupsForUser, user.Login), ServiceExceptionKind.GeneralWebDavError);
					}
				}

				usersAndGroupsHelper.ClearCache();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
			}
		}

		/// <summary>
		/// Delete group
		/// </summary>
		public async Task DeleteGroup(string group)
		{
			var scope = string.Format(ScopePrefix, "DeleteGroup");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Delete group {group}");

				// Sends the given name straight to the server with no local existence check; the
				// server's result decides success.
				var result = await webDavHelper.Client.DeleteUserGroup(group);
				if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotDeleteUserGroup, group), ServiceExceptionKind.GeneralWebDavError);

				usersAndGroupsHelper.ClearCache();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
			}
		}

		/// <summary>
		/// Delete user
		/// </summary>
		public async Task DeleteUser(string user)
		{
			var scope = string.Format(ScopePrefix, "DeleteUser");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Delete user {user}");

				// The login is passed as given; no check against the loaded list is made.
				var result = await webDavHelper.Client.DeleteUser(user);
				if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotDeleteUser, user), ServiceExceptionKind.GeneralWebDavError);

				usersAndGroupsHelper.ClearCache();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
			}
		}

		/// <summary>
		/// Reset user
		/// </summary>
		public async Task ResetUser(string user)
		{
			var scope = string.Format(ScopePrefix, "ResetUser");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Reset user {user}");

				// What a reset changes is decided by the server; afterwards the cache is cleared
				// like the other writes.
				var result = await webDavHelper.Client.ResetUser(user);
				if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotResetUser, user), ServiceExceptionKind.GeneralWebDavError);

				usersAndGroupsHelper.ClearCache();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
			}
		}

        /// <summary>
        /// Send Email with QRCode
        /// </summary>
        public async Task SendEmailQRCode(string user)
        {
            var scope = string.Format(ScopePrefix, "SendEmailQRCode");

            try
            {
                var stopwatch = (Stopwatch)null;
                if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Send Email with QR Code {user}");

                // Only triggers the server's TOTP email; the cache is not cleared here.
                var result = await webDavHelper.Client.SendTOTPemail(user);
                if (!result.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotSendEmail, user), ServiceExceptionKind.GeneralWebDavError);

                if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
            }
        }

        /// <summary>
        /// Load group
        /// </summary>
        public async Task<Group> LoadGroup(string group)
		{
			var scope = string.Format(ScopePrefix, "LoadGroup");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Loading user group {group}");

				var list = await webDavHelper.Client.UsersAndGroups();
				if (!list.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotLoadGroup, group), ServiceExceptionKind.GeneralWebDavError);

				if (list.Groups != null)
				{
					// Matches the group name by exact case, unlike the case-insensitive duplicate
					// check in SaveGroup.
					var grp = list.Groups.FirstOrDefault(g => g.Name == group);
					if (grp == null) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotFoundGroup, group), ServiceExceptionKind.Error);

					// Id is set to the group name, so SaveGroup takes the update path for a loaded
					// group. Users starts empty in case the server returns no users.
					var result = new Group
					{
						Id = grp.Name,
						Name = grp.Name,
						IsProtected = grp.IsProtected,
						IsAdministrative = grp.IsAdmin,
						Users = new List<WebDavUser>()
					};

					if (list.Users != null)
					{
						var users = list.Users.ToList();
						// Members are users whose Groups contain the requested name, sorted by
						// login.
						result.Users = users.Where(user => user.Groups.Contains(group)).Select(user => user).OrderBy(user => user.Login).ToList();
					}

					if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
					return result;
				}

				// Reached only when the server returned no groups at all.
				throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotFoundGroup, group), ServiceExceptionKind.Error);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				// Returned only if HandleException itself returns without throwing.
				return null;
			}
		}

		/// <summary>
		/// Load user
		/// </summary>
		public async Task<User> LoadUser(string user)
		{
			var scope = string.Format(ScopePrefix, "LoadUser");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Loading user {user}");

				var list = await webDavHelper.Client.UsersAndGroups();
				if (!list.Success) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotLoadUser, user), ServiceExceptionKind.GeneralWebDavError);

				if (list.Users != null)
				{
					// Matches the login by exact case; Id is then set to that login.
					var u = list.Users.FirstOrDefault(usr => usr.Login == user);
					if (u == null) throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotFoundUser, user), ServiceExceptionKind.Error);

					var result = new User
					{
						Id = u.Login,
						Login = u.Login,
						Email = u.Email,
						RealName = u.FullName,
						IsInactive = u.Inactive,
						IsAllowSharing = u.AllowSharing,
						TotpEnabled = u.TotpEnabled,
						ListGroups = u.Groups.OrderBy(g => g).ToList(),
						Restrictions = u.Restrictions,
                        Level = (LevelType)u.Level,
					};
				    // Only NameAndPasswordOnly is mapped; any other server value leaves the
				    // model's default.
				    if (u.Authentication == Authentication.NameAndPasswordOnly)
				    {
				        result.Authentication = AuthenticationType.NameAndPasswordOnly;
				    }
				    // Any user not marked as named is reported as a floating user.
				    result.Licenced = u.IsNamed ? LicencedType.NamedUser : LicencedType.FloatingUser;

					if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
					return result;
				}

				throw new ServiceException(string.Format(LocalizationTerms.UsersAndGroups_Message_CouldNotFoundUser, user), ServiceExceptionKind.Error);
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Load the list of all groups and associated users
		/// </summary>
		public async Task<List<Group>> List()
		{
			var scope = string.Format(ScopePrefix, "List");

			try
			{
				var stopwatch = (Stopwatch)null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope);

				var list = await webDavHelper.Client.UsersAndGroups();
				if (!list.Success) throw new ServiceException(LocalizationTerms.UsersAndGroups_Message_CouldNotLoadTheListUsersAndGroups, ServiceExceptionKind.GeneralWebDavError);

				// An empty user list lets groups still be built when the server returns no users.
				var users = new List<WebDavUser>();
				if (list.Users != null) users = list.Users.ToList();

				var groups = new List<Group>();

				if (list.Groups != null)
				{
					foreach (var group in list.Groups)
					{
						// The "*" entry is not reported as a group.
						if (group.Name != "*")
						{
							var current = new Group
							{
								Id = group.Name,
								Name = group.Name,
								IsProtected = group.IsProtected,
								IsAdministrative = group.IsAdmin
							};
							groups.Add(current);
							// The group is added to the result first and gets its members sorted
							// by login; the same user can appear in several groups.
							current.Users = users.Where(user => user.Groups.Contains(group.Name)).Select(user => user).OrderBy(user => user.Login).ToList();
						}
					}
				}

				// Groups are sorted by name, whatever order the server returned them in.
				groups = groups.OrderBy(g => g.Name).ToList();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
				return groups;
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

        /// <summary>
        /// Load the list of all users
        /// </summary>
        public async Task<List<string>> AllUsers()
        {
            // The list starts with a fixed "<Any User>" entry, followed by logins in server order.
            // This method has no Success check, tracing or exception handling, so exceptions reach
            // the caller.
            List<string> users = new List<string> {"<Any User>"};

            var list = await webDavHelper.Client.UsersAndGroups();

            users.AddRange(list.Users.Select(u => u.Login));

            return users;
        }

        /// <summary>
        /// Load the list of all groups
        /// </summary>
        public async Task<List<string>> AllGroups()
        {
            // Starts with the same "<Any User>" entry, then every group name in server order,
            // including "*", which List() leaves out.
            List<string> groups = new List<string> {"<Any User>"};

            var list = await webDavHelper.Client.UsersAndGroups();

            groups.AddRange(list.Groups.Select(u => u.Name));

            return groups;
        }

	}
}
