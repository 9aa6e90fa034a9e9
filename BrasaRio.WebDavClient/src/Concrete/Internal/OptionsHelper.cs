/*
 * Reads server configuration from one set of HTTP response headers and turns it into typed values:
 * raw strings and lists, flags, integers, a capability bit set, a TOTP setting, a protocol number,
 * an upload-cleaning setting, server messages and usage restrictions. The constructor keeps the
 * header collection, and each method reads from it on its own, so the methods can be called in any
 * order. A missing or unrecognised header gives a fallback result such as null, false, -1, 0,
 * None, User or an empty list, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using BrasaRio.WebDavClient.Models.Options;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
    /// <summary>
    /// This internal helper class is used to parse the headers that BrasaRio
    /// returns, taking apart only some of the configuration information.
    /// </summary>
    internal class OptionsHelper
    {
        /// <summary>
        /// Maps each comma-separated token to a UserCapabilities flag. Lookups use the default
        /// comparer, so tokens must match exactly and in the same case.
        /// </summary>
        private static readonly Dictionary<string, UserCapabilities> userCapabilityValues = new Dictionary<string, UserCapabilities>
        {
            { "ADDD", UserCapabilities.AddDocument },
            { "ADDF", UserCapabilities.AddFolder },
            { "EDITF", UserCapabilities.EditFolder },
            { "VIEW", UserCapabilities.Download },
            { "CHKOUT", UserCapabilities.CheckOut },
            { "CHKIN", UserCapabilities.CheckIn },
            { "CAN", UserCapabilities.CancelCheckOut },
            { "DELD", UserCapabilities.DeleteDocument },
            { "DELF", UserCapabilities.DeleteFolder },
            { "REND", UserCapabilities.RenameDocument },
            { "RENF", UserCapabilities.RenameFolder },
            { "HIST", UserCapabilities.ShowVersionHistory },
            { "SUB", UserCapabilities.Subscribe },
            { "UNSUB", UserCapabilities.Unsubscribe },
            { "PERM", UserCapabilities.Permissions },
            { "AQRY", UserCapabilities.AdvancedQuery },
            { "SQRY", UserCapabilities.SimpleQuery },
            { "GANDU", UserCapabilities.GroupsAndUsers },
            { "SAF", UserCapabilities.ShowAdminFolders },
            { "PREF", UserCapabilities.ChangePreferences },
            { "REF", UserCapabilities.Refresh },
            { "REFA", UserCapabilities.RefreshAll },
            { "DISC", UserCapabilities.Disconnect },
            { "NEWS", UserCapabilities.NewServer },
            { "REMS", UserCapabilities.RemoveServer },
            { "ALL", UserCapabilities.All }
        };

        private readonly HttpResponseHeaders headers;
        public OptionsHelper(HttpResponseHeaders headers)
        {
            this.headers = headers;
        }

        /// <summary>
        /// Only the first value is used when the header appears more than once. Null means the
        /// header is absent.
        /// </summary>
        internal string GetStringValue(string headerName)
        {
            if (headers.TryGetValues(headerName, out var values))
            {
                return values.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when the header is absent, so callers such as
        /// GetServerMessages must check for null.
        /// </summary>
        internal List<string> GetStringValues(string headerName)
        {
            if (headers.TryGetValues(headerName, out var values))
            {
                return values.ToList();
            }
            return null;
        }

        internal bool GetBooleanValue(string headerName)
        {
            // Only the exact text "1" gives true. Values such as "true" or "yes", or a missing
            // header, give false.
            return headers.TryGetValues(headerName, out var values) && (values.FirstOrDefault() == "1");
        }

        internal int GetIntValue(string headerName)
        {
            // -1 is returned when the header is absent or its value is not an integer. An actual
            // header value of "-1" cannot be told apart from those cases.
            if (headers.TryGetValues(headerName, out var values) && int.TryParse(values.FirstOrDefault(), out var intValue))
            {
                return intValue;
            }
            return -1;
        }

        internal UserCapabilities GetUserCapabilities()
        {
            // headers value example:
            // x-brasario-userCapabilities: CHKOUT,CHKIN,ADDD,VIEW,DELD,REND,HIST,SUB,UNSUB,CAN,AQRY,SQRY

            var capabilities = UserCapabilities.None;

            if (headers.TryGetValues("x-brasario-userCapabilities", out var headerValues))
            {
                var value = headerValues.FirstOrDefault();
                if (!string.IsNullOrEmpty(value))
                {
                    // Tokens are not trimmed, so "CHKOUT, CHKIN" yields " CHKIN", which matches
                    // nothing. For "ADDD,VIEW,XYZ" the result is AddDocument | Download, and the
                    // unknown XYZ is skipped.
                    foreach (var userCapability in value.Split(new[] { ',' }))
                    {
                        if (userCapabilityValues.ContainsKey(userCapability))
                        {
                            capabilities |= userCapabilityValues[userCapability];
                        }
                    }
                }
            }
            return capabilities;
        }

        internal bool? GetAuthenticateTotp()
        {
            // header value example is:
            //   x-brasario-authenticate: totp=True

            if (headers.TryGetValues("x-brasario-authenticate", out var values))
            {
                var value = values.FirstOrDefault();
                if (!string.IsNullOrEmpty(value))
                {
                    // Each comma-separated part is split on '=', and the first part whose key is
                    // exactly "totp" with a value that parses as a bool decides the result.
                    // bool.TryParse ignores case, so "True" and "false" both work.
                    var totpOption = value.Split(new [] { ',' });
                    foreach (var param in totpOption)
                    {
                        var keyValue = param.Split(new [] { '=' });
                        if (keyValue.Length >= 2 && keyValue[0] == "totp" && bool.TryParse(keyValue[1], out var boolValue))
                        {
                            return boolValue;
                        }
                    }
                }
            }
            // Null means the header is absent or holds no valid totp entry, which callers can tell
            // apart from an explicit false.
            return null;
        }

        internal int GetProtocolNumber()
        {
            // Unlike GetIntValue, this method falls back to 0 rather than -1.
            if (headers.TryGetValues("x-brasario-protocol", out var values) && int.TryParse(values.FirstOrDefault(), out var intValue))
            {
                return intValue;
            }
            return 0;
        }

        internal CleanOnUploadSetting GetCleanOnUploadSetting()
        {
            if (headers.TryGetValues("x-brasario-cleanOnUpload", out var values))
            {
                var value = values.FirstOrDefault();
                // Only lowercase "yes" and "no" are recognised. Any other value, or a missing
                // header, gives User.
                if (value == "yes")
                {
                    return CleanOnUploadSetting.Yes;
                }

                if (value == "no")
                {
                    return CleanOnUploadSetting.No;
                }
            }
            return CleanOnUploadSetting.User;
        }

        internal List<ServerMessage> GetServerMessages()
        {
            var result = new List<ServerMessage>();

            // A non-empty warning is added first, as a critical read-only message.
            var warning = GetStringValue("x-brasario-warning");
            if (!string.IsNullOrEmpty(warning))
            {
                result.Add(
                    new ServerMessage
                    {
                        Title = "BrasaRio Warning",
                        Body = warning,
                        ReadonlyMode = true,
                        Type = MessageType.Critical
                    });
            }

            var messages = GetStringValues("x-brasario-message");
            if (messages != null && messages.Any())
            {
                // Messages whose text is ordinally equal to the warning are dropped, so the same
                // text is not shown twice. When there is no warning, CompareOrdinal against null
                // is non-zero, so every message is kept.
                result.AddRange(messages
                    .Where(m => string.CompareOrdinal(warning, m) != 0)
                    .Select(m =>
                        new ServerMessage
                        {
                            Title = "BrasaRio Message",
                            Body = m,
                            ReadonlyMode = false,
                            Type = MessageType.Warning
                        }));
            }

            return result;
        }

        internal List<Restriction> GetRestrictions()
        {
            // x-brasario-restrictions: LICENSE:perday=100,perweek=100,permonth=100;INSTANCE:perday=28,perweek=28,permonth=28

            var result = new List<Restriction>();

            var restrictions = GetStringValue("x-brasario-restrictions");
            if (!string.IsNullOrEmpty(restrictions))
            {
                // For "LICENSE:perday=100,perweek=100,permonth=100;INSTANCE:perday=28", two
                // restrictions result: LICENSE with 100, 100, 100, and INSTANCE with PerDay 28 and
                // -1 for PerWeek and PerMonth. Empty blocks, such as one after a trailing ';', are
                // skipped.
                foreach (var block in restrictions.Split(new[] {';'}).Where(s => !string.IsNullOrEmpty(s)))
                {
                    var restriction = new Restriction
                    {
                        Title = block.Substring(0, block.IndexOf(':'))
                    };
                    // The text after the first ':' is split into key=value pairs, and empty
                    // entries are removed.
                    var values = block.Substring(block.IndexOf(':') + 1).Split(new[] { ',' }).Where(s => !string.IsNullOrEmpty(s)).ToList();
                    restriction.PerDay = GetRestrictedNumber("perday", values);
                    restriction.PerWeek = GetRestrictedNumber("perweek", values);
                    restriction.PerMonth = GetRestrictedNumber("permonth", values);
                    result.Add(restriction);
                }
            }
            return result;
        }

        private int GetRestrictedNumber(string timeRangeField, List<string> allValues)
        {
            // The first entry that starts with the field name wins, and the number after its first
            // '=' is parsed. "perday=100" gives 100. A bare "perday" has no '=', so the whole text
            // is parsed, the parse fails, and the result is -1.
            var value = allValues.FirstOrDefault(v => v.StartsWith(timeRangeField));
            if (!string.IsNullOrEmpty(value) && int.TryParse(value.Substring(value.IndexOf('=') + 1), out var intValue))
            {
                return intValue;
            }
            return -1;
        }
    }
}
