/*
 * Adapts the shared dependency list to program dependencies. The base class passes each dependency
 * to the overrides below, which cast it to ProgramDependency and act only when the cast succeeds.
 * Opening a program shows its file through FileSystemUtil.ExploreFile using the full name, and any
 * exception from that call goes to Global.HandleException.
 */
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Controls.Dependencies
{
    /// <summary>
    /// A control that contains a list of program dependencies.
    /// </summary>
    internal class ProgramDependencyListControl : DependencyListControlBase
    {
        public ProgramDependencyListControl()
        { }

        #region methods

        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            ProgramDependency pDependency = dependency as ProgramDependency;
            if (pDependency != null)
            {
                return string.Format(CSContracts.Resources.OpenProgram, pDependency.FullName);
            }
            // An empty tooltip is returned for a dependency of any other type.
            return string.Empty;
        }

        protected override bool CanOpen(DependencyBase dependency)
        {
            ProgramDependency pDependency = dependency as ProgramDependency;
            // A dependency of another type returns true, so only a program dependency without a
            // path is reported as not openable.
            return (pDependency == null) || pDependency.HasPath;
        }

        protected override void Open(DependencyBase dependency)
        {
            ProgramDependency pDependency = dependency as ProgramDependency;
            if (pDependency != null)
            {
                // Forwards to the public static overload, which callers outside this list can also
                // use.
                Open(pDependency);
            }
        }

        #endregion

        #region properties

        protected override string NoItemsMessage
        {
            get
            {
                return string.Format(CSContracts.Resources.HasNoProgs, ModelName);
            }
        }

        #endregion

        #region methods

        public static void Open(ProgramDependency programDependency)
        {
            try
            {
                FileSystemUtil.ExploreFile(programDependency.FullName);
            }
            catch (Exception ex)
            {
                // Exceptions are caught so that a failed open is reported through the global
                // handler rather than escaping to the caller.
                Global.HandleException(ex, null, null);
            }
        }
        #endregion
    }
}
