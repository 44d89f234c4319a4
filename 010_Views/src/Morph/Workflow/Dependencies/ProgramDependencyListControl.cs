/*
 * Provides the dependency list for scripts, commands and executables and opens the program's file
 * through ExploreFile. CanOpen turns opening off for program entries that have no path, while
 * other dependency types stay openable. Errors go to the global exception handler instead of a
 * message box with an owner.
 */
using System;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Workflow.Dependencies
{
    internal class ProgramDependencyListControl : ContentHostControl
    {
        public ProgramDependencyListControl()
        {
        }

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            if (dependency is ProgramDependency programDependency)
            {
                return GetLocalizedFormat("Show file {0}", programDependency.FullName);
            }

            return string.Empty;
        }

        protected override bool CanOpen(ModelDependency dependency)
        {
            // An entry that is not a ProgramDependency returns true; a ProgramDependency returns
            // true only when HasPath is set.
            return !(dependency is ProgramDependency programDependency) || programDependency.HasPath;
        }

        protected override void Open(ModelDependency dependency)
        {
            if (dependency is ProgramDependency programDependency)
            {
                Open(programDependency);
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("'{0}' is not using any Script/Command/SSIS/Exe.", GetStatusText());

        /// <summary>
        /// The static overload opens a program dependency without needing an instance of this
        /// control.
        /// </summary>
        public static void Open(ProgramDependency programDependency)
        {
            try
            {
                programDependency.FullName.ExploreFile();
            }
            catch (Exception error)
            {
                // Both extra arguments are null, so the shown code gives the handler no owner
                // window or additional context.
                Global.HandleException(error, null, null);
            }
        }
    }
}
