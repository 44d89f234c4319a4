/*
 * Sets up user permission defaults and reads shared file names from XML. The static constructor
 * sets UserPermissionConfiguration's version and an empty fail-safe permission list, moving its
 * initStage from 1 to 2. AdminViaWebMatcher maps one exact string to a permission.
 * SharedFileValues is a lazy, restartable sequence over the text of every F element under the SF
 * child of a data element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static class UserPermissionDefaults
    {
        internal static int ConfigurationRevision;

        static UserPermissionDefaults()
        {
            UserPermissionConfiguration.version = 1;
            // initStage is 1 while the fail-safe value is built and becomes 2 only after it has
            // been stored.
            UserPermissionConfiguration.initStage = 1;
            UserPermissionConfiguration.failSafeValue = new UserPermissionConfiguration(Array.Empty<ServerWideUserPermission>());
            UserPermissionConfiguration.initStage = 2;
        }

        internal sealed class AdminViaWebMatcher : FSharpFunc<string, FSharpOption<ServerWideUserPermission>>
        {
            internal static readonly AdminViaWebMatcher Instance = new AdminViaWebMatcher();

            internal AdminViaWebMatcher()
            {
            }

            public override FSharpOption<ServerWideUserPermission> Invoke(string x)
            {
                // Ordinal and case-sensitive: "adminviaweb" does not match and yields None, which
                // F# represents as null.
                if (string.Equals(x, "AdminViaWeb"))
                {
                    return FSharpOption<ServerWideUserPermission>.Some(ServerWideUserPermission.ServerAdminViaWeb);
                }
                return null;
            }
        }

        internal sealed class SharedFileValues : GeneratedSequenceBase<string>
        {
            public XElement data;
            public IEnumerator<XElement> enumerator;
            /// <summary>
            /// 0 means not started, 2 means an item was just produced, 3 means finished; 1 holds
            /// only briefly while the enumerator is created.
            /// </summary>
            public int StateCode;
            public string current;

            public SharedFileValues(XElement data, IEnumerator<XElement> enumerator, int stateCode, string current)
            {
                this.data = data;
                this.enumerator = enumerator;
                StateCode = stateCode;
                this.current = current;
            }

            /// <summary>
            /// For an SF element holding F values "a" and "b", the calls return "a" (1), "b" (1),
            /// then 0, with current null and the enumerator disposed.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<string> next)
            {
                bool advance = StateCode != 1 && StateCode != 3;
                if (advance && StateCode != 2)
                {
                    // A data element with no SF child makes this line throw.
                    enumerator = data.Element("SF").Elements("F").GetEnumerator();
                    StateCode = 1;
                }
                if (StateCode != 3)
                {
                    if (advance && enumerator.MoveNext())
                    {
                        XElement element = enumerator.Current;
                        StateCode = 2;
                        current = element.Value;
                        return 1;
                    }
                    StateCode = 3;
                    enumerator?.Dispose();
                    enumerator = null;
                    StateCode = 3;
                }
                current = null;
                return 0;
            }

            /// <summary>
            /// The state is set to 3 before Dispose, so the loop ends after one pass even if
            /// Dispose throws; that error is kept and rethrown after cleanup.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                while (StateCode != 3)
                {
                    try
                    {
                        if (StateCode != 0)
                        {
                            StateCode = 3;
                            enumerator?.Dispose();
                        }
                        StateCode = 3;
                        current = null;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
                if (error != null)
                {
                    throw error;
                }
            }

            /// <summary>
            /// True only mid-iteration, when an enumerator may still be open and needs Close.
            /// </summary>
            public override bool CheckClose => StateCode != 0 && StateCode != 3;

            public override string LastGenerated => current;

            public override IEnumerator<string> GetFreshEnumerator()
            {
                // Each enumeration gets a fresh copy at state 0, so it re-reads data from the
                // start and shares no position with other copies.
                return new SharedFileValues(data, null, 0, null);
            }
        }
    }
}
