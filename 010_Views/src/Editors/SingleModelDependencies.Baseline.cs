/*
 * Builds a dependency report for the module returned by AppHost.ActiveModule(). The constructor
 * registers four dependency types, and each report override queries Morph.Engine.ModelDependencies
 * with a new Model wrapped around the active module plus the module itself, then packs the results
 * into DependencyGroup lists. Connector results are split into a shared and a non-shared group,
 * while calls, paths and external programs each come back as one group.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.ModelDependencies;

namespace Editors
{
    internal sealed class
        ModelDependencyReport :
            ModelDependencyReportBase
    {
        public
            ModelDependencyReport (
            )
        {
            // Registers the four dependency types this report covers, handed to the base class in
            // this array order.
            SetDependencyTypes (
                new[]
            {
                Morph.CSContracts.DependencyType.Call,
                Morph.CSContracts.DependencyType.Connector,
                Morph.CSContracts.DependencyType.
                    ExternalProgram,
                Morph.CSContracts.DependencyType.File,
            }
                );
        }

        /// <summary>
        /// The active module is read again on every call, so each report reflects whichever module
        /// is active at that moment.
        /// </summary>
        protected override List<DependencyGroup> CallReports (
            )
        {
            return
            new List<DependencyGroup>
            {
                new DependencyGroup (
                    Morph.Engine.ModelDependencies.GetCallsForModule (
                        new Morph.Engine.Model (AppHost.ActiveModule ()),
                        AppHost.ActiveModule ()))
            };
        }

        protected override List<DependencyGroup> ConnectorReports (
            )
        {
            ConnectorDependency[] deps =
                Morph.Engine.ModelDependencies.GetConnectorsForModule (
                    ConnectorRepository.
                        Current (),
                    new Morph.Engine.Model (AppHost.ActiveModule ()),
                    AppHost.ActiveModule ());

            // The two filters are exact complements on IsShared, so every connector lands in
            // exactly one group; either group may be empty.
            var shared = new DependencyGroup (
                    StringTable.Get (1647247080),
                    deps
                        .Where (
                            e => e.
                                IsShared)
                        .ToList ());
            var notShared = new DependencyGroup (
                    StringTable.Get (1647247099),
                    deps
                        .Where (
                            e => !e.
                                IsShared)
                        .ToList ());

            // The shared group is always placed before the non-shared one.
            return new List<DependencyGroup>
            {
                shared,
                notShared
            };
        }

        protected override List<DependencyGroup> PathReports (
            )
        {
            return
            new List<DependencyGroup>
            {
                new DependencyGroup (
                    Morph.Engine.ModelDependencies.GetPathsForModule (
                        new Morph.Engine.Model (AppHost.ActiveModule ()),
                        AppHost.ActiveModule ()))
            };
        }

        protected override List<DependencyGroup> ExternalProgramReports (
            )
        {
            return
            new List<DependencyGroup>
            {
                new DependencyGroup (
                    Morph.Engine.ModelDependencies.
                        GetExternalProgramsForModule (
                            new Morph.Engine.Model (AppHost.ActiveModule ()),
                            AppHost.ActiveModule ()))
            };
        }

        protected override string ReportTitle
        {
            get
            {
                // The title is looked up in the string table on each get rather than cached.
                return StringTable.Get (1647247250);
            }
        }
    }
}
