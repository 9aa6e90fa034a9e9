/*
 * Keeps the list of saved server connections and their passwords. Reads go through the connection
 * helper's GetConnections or GetConnectionByName. Passwords are kept separately in the credential
 * store, under a key built from the connection id. Save and Remove write the whole list back to a
 * JSON file. Every public method follows the same pattern: it builds a scope name, times the call
 * when tracing is on, and passes any exception to HandleException, returning Guid.Empty, null or
 * nothing instead of throwing. Save and Remove change the list instance returned by GetConnections
 * and then serialize that same instance, so the file reflects those changes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public class ConnectionsService : BaseService, IConnectionsService
    {
        /// <summary>
        /// Formatted with the method name to give the scope passed to tracing and error handling,
        /// for example "ConnectionsService.Load".
        /// </summary>
        private const string ScopePrefix = "ConnectionsService.{0}";
        private readonly IFileSystemHelper fileHelper;
        private readonly ICredentialHelper credentialHelper;
        /// <summary>
        /// Read by UpdatePassword to find the current session's connection by name.
        /// </summary>
        private readonly IContext context;
        private readonly IConnectionHelper connectionHelper;

        public ConnectionsService(IFileSystemHelper fileHelper,
                                        ICredentialHelper credentialHelper,
                                        IContext context,
                                        Serilog.ILogger logger,
                                        IConnectionHelper connectionHelper) : base(context, logger)
        {
            this.fileHelper = fileHelper;
            this.credentialHelper = credentialHelper;
            this.context = context;
            this.connectionHelper = connectionHelper;
        }

        public async Task<Guid> GetLastConnection()
        {
            string scope = string.Format(ScopePrefix, nameof(GetLastConnection));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, null);
                }

                Guid result = (await connectionHelper.GetConnections()).LastConnectionId;

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                // Failures yield Guid.Empty rather than an exception reaching the caller.
                return Guid.Empty;
            }
        }

        public async Task<List<ListItem>> List()
        {
            string scope = string.Format(ScopePrefix, nameof(List));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, null);
                }

                // The display name falls back to Host when Name is null or empty. A connection
                // saved with Name "" and Host "srv1" is listed as "srv1". Passwords are not filled
                // in here.
                List<ListItem> result = (await connectionHelper.GetConnections()).Connections.Select(c => new ListItem
                {
                    Id = c.Id,
                    Name = string.IsNullOrEmpty(c.Name) ? c.Host : c.Name,
                }).ToList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                // Callers get null, not an empty list, when the lookup fails.
                return null;
            }
        }

        public async Task<ConnectionOptions> Load(Guid id)
        {
            string scope = string.Format(ScopePrefix, nameof(Load));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Getting connection '{id}'");
                }

                // Null entries in the stored list are skipped, and the first entry with the id
                // wins.
                ConnectionOptions result = (await connectionHelper.GetConnections()).Connections.FirstOrDefault(c => c != null && c.Id == id);
                if (result != null)
                {
                    // Only Digest and MultiFactor connections get their stored password. Other
                    // types are returned with whatever Password the loaded entry already holds.
                    if (result.Type == AuthenticationType.Digest || result.Type == AuthenticationType.MultiFactor)
                    {
                        string password = credentialHelper.GetCredential(ConstructCredentialsId(id));
                        // An empty or missing credential leaves Password as loaded instead of
                        // clearing it.
                        if (!string.IsNullOrEmpty(password))
                        {
                            result.Password = password;
                        }
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        public async Task<ConnectionOptions> LoadByName(string name)
        {
            string scope = string.Format(ScopePrefix, nameof(LoadByName));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Getting connection '{name}'");
                }

                ConnectionOptions result = await connectionHelper.GetConnectionByName(name);
                // Unlike Load, only Digest connections get the stored password here. A MultiFactor
                // connection comes back without its password being filled from the credential
                // store.
                if (result != null && result.Type == AuthenticationType.Digest)
                {
                    string password = credentialHelper.GetCredential(ConstructCredentialsId(result.Id));
                    if (!string.IsNullOrEmpty(password))
                    {
                        result.Password = password;
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        public async Task<ConnectionOptions> GetByServer(string name)
        {
            string scope = string.Format(ScopePrefix, nameof(GetByServer));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Getting connection '{name}'");
                }

                // Matches Host with ordinal, case-sensitive string equality, and the first match
                // wins. The argument is compared with Host only, never with Name.
                ConnectionOptions result = (await connectionHelper.GetConnections()).Connections.FirstOrDefault(c => c.Host == name);
                if (result != null && result.Type == AuthenticationType.Digest)
                {
                    string password = credentialHelper.GetCredential(ConstructCredentialsId(result.Id));
                    if (!string.IsNullOrEmpty(password))
                    {
                        result.Password = password;
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        public async Task UpdatePassword(string newPassword)
        {
            string scope = string.Format(ScopePrefix, nameof(UpdatePassword));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Updating password for connection '{context.ConnectionName}'");
                }

                // The current session's connection is looked up by the name held in the context,
                // not by id.
                ConnectionOptions connection = await connectionHelper.GetConnectionByName(context.ConnectionName);
                if (connection != null)
                {
                    // The credential store is rewritten only when the connection remembers its
                    // password and a credential already exists, so this path never creates a new
                    // stored credential.
                    if (connection.RememberPassword)
                    {
                        string id = ConstructCredentialsId(connection.Id);
                        if (!string.IsNullOrEmpty(credentialHelper.GetCredential(id)))
                        {
                            credentialHelper.SetCredentials(id, connection.Username, newPassword);
                        }
                    }
                    // The new password is set only on the loaded object. Nothing here writes the
                    // connection list back to the file.
                    connection.Password = newPassword;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
            }
        }

        public async Task<Guid> Save(ConnectionOptions connection)
        {
            // Thrown before the try block, so a null argument reaches the caller instead of being
            // handled by HandleException.
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            string scope = string.Format(ScopePrefix, nameof(Save));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Saving connection '{connection.Name}'");
                }

                ConnectionsList connections = await connectionHelper.GetConnections();

                // This fresh id is used only when no stored entry matches; it then becomes the new
                // connection's id.
                Guid result = Guid.NewGuid();
                // The ?. operator lets null entries in the list be skipped. On a match, every
                // field except Password and OneTimeCode is copied onto the stored entry, which
                // keeps its place in the list.
                ConnectionOptions existing = connections.Connections.FirstOrDefault(c => c?.Id == connection.Id);
                if (existing != null)
                {
                    result = connection.Id;
                    existing.Host = connection.Host;
                    existing.Name = connection.Name;
                    existing.Port = connection.Port;
                    existing.Username = connection.Username;
                    existing.IsSecure = connection.IsSecure;
                    existing.Type = connection.Type;
                    existing.RememberPassword = connection.RememberPassword;
                }
                else
                {
                    // The caller's own object joins the list, so the clearing of Password and
                    // OneTimeCode below also keeps them out of the saved file.
                    connection.Id = result;
                    connections.Connections.Add(connection);
                }

                // This must run before Password is cleared below, or an empty password would be
                // stored. Turning RememberPassword off deletes any credential saved earlier under
                // this id.
                if (connection.RememberPassword)
                {
                    credentialHelper.SetCredentials(ConstructCredentialsId(result), connection.Username, connection.Password);
                }
                else
                {
                    credentialHelper.RemoveCredentials(ConstructCredentialsId(result));
                }

                connection.Password = string.Empty;
                connection.OneTimeCode = string.Empty;

                // This equals result in both branches, because a new connection was just given
                // that id.
                connections.LastConnectionId = connection.Id;
                // The write is awaited, so Save returns only after the file is written, and a
                // failure while writing reaches the catch below.
                await SaveConnections(connections);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
                return result;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return Guid.Empty;
            }
        }

        public async Task Remove(Guid id)
        {
            string scope = string.Format(ScopePrefix, nameof(Remove));
            try
            {
                Stopwatch sw = null;
                if (IsTracingEnabled)
                {
                    sw = TraceServiceCallStart(scope, $"Removing connection '{id}'");
                }

                ConnectionsList connections = await connectionHelper.GetConnections();

                ConnectionOptions existing = connections.Connections.FirstOrDefault(c => c != null && c.Id == id);
                if (existing != null)
                {
                    connections.Connections.Remove(existing);
                }

                // The list is written even when no entry matched. The credential is removed only
                // after a successful write, so if the write throws, the stored password stays.
                await SaveConnections(connections);
                credentialHelper.RemoveCredentials(ConstructCredentialsId(id));

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(sw, scope, null);
                }
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
            }
        }

        private async Task SaveConnections(ConnectionsList connectionList)
        {
            string filename = await connectionHelper.GetFileConnectionsPath();
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the JSON writer flushes the StreamWriter into
                // the MemoryStream without closing it. The stream then stays usable for SaveFile
                // below.
                using (JsonTextWriter textWriter = new JsonTextWriter(new StreamWriter(stream, Encoding.UTF8, 65536, true)))
                {
                    // StringEnumConverter writes enums, such as the authentication type, as their
                    // names instead of as numbers.
                    JsonSerializer ser = new JsonSerializer
                    {
                        Converters = { new StringEnumConverter() },
                    };
                    ser.Serialize(textWriter, connectionList);
                }
                fileHelper.SaveFile(filename, stream, false);
            }
        }

        private string ConstructCredentialsId(Guid id)
        {
            // Every method builds the credential key here, so Save, Load, UpdatePassword and
            // Remove all use the same key. The Guid is printed in its default hyphenated form
            // after the prefix.
            return $"BrasaRio{id}";
        }
    }
}
