using System;

namespace Morph.DataDrivers.PowerBi.Model
{

    /// <summary>
    /// Describes Power BI workspace.
    /// </summary>
    public abstract class WorkspaceId
    {

        /// <summary>
        /// Constructs the object.
        /// </summary>
        protected WorkspaceId()
        {
        }


        /// <summary>
        /// User own workspace.
        /// </summary>
        public static readonly WorkspaceId My = new MyWorkspace();


        /// <summary>
        /// Constructs the workspace identifier from definition saved in data driver settings
        /// </summary>
        /// <param name="useWorkspace">Specifies if we use user-own or not</param>
        /// <param name="workspaceName">if the <paramref name="useWorkspace"/> is false, this parameter is ignored.</param>
        public static WorkspaceId Create(bool useWorkspace, string workspaceName)
        {
            if (!useWorkspace)
            {
                // This returns the one shared instance, so the name is ignored even when it is
                // null.
                return My;
            }
            else
            {
                // The NamedWorkspace constructor throws ArgumentException when the name is null,
                // empty or whitespace.
                return new NamedWorkspace(workspaceName);
            }
        }


        public override string ToString()
        {
            switch (this)
            {
                case MyWorkspace:
                    return StringResolver.Lookup(-1523475912);
                case NamedWorkspace nw:
                    // The trimmed name is placed between two looked-up text pieces.
                    return StringResolver.Lookup(-1523475931) + nw.Name + StringResolver.Lookup(-1523336489);
                default:
                    // The base constructor is protected, so other subclasses can exist; any
                    // subclass other than these two throws here unless it overrides ToString.
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// User own workspace.
        /// </summary>
        public sealed class MyWorkspace : WorkspaceId
        {
            /// <summary>
            /// Constructs the object.
            /// </summary>
            public MyWorkspace()
            {
            }
        }



        /// <summary>
        /// Non user-own workspace.
        /// </summary>
        public sealed class NamedWorkspace : WorkspaceId
        {

            /// <summary>
            /// Constructs the object.
            /// </summary>
            public NamedWorkspace(string name)
            {
                // Null, empty and whitespace-only names are rejected here, before the trailing
                // whitespace is trimmed.
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException(
                        StringResolver.Lookup(-1523475868),
                        StringResolver.Lookup(-1523475899));
                }
                // Only trailing whitespace is removed, so "Sales  " is stored as "Sales" while
                // leading spaces are kept.
                NameToStorage = name.TrimEnd();
            }


            /// <summary>
            /// Workspace name.
            /// </summary>
            public string Name => NameToStorage;


            /// <summary>
            /// Stored workspace name. This name is used to construct the object.
            /// </summary>
            private readonly string NameToStorage;

        }

    }

}
