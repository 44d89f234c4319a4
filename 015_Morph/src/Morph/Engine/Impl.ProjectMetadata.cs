/*
 * Bundles ProtoColumn instances into fixed column sets used to build project-metadata tables, and
 * defines the config and mode values that go with them. Each column set returns its columns
 * through AsArray in a fixed order. ProgramDependencyColumns.AddRow appends one row by first
 * passing the row index and that array to insure_that_all_columns_match_length, then adding a
 * value to each column. The column and config classes define equality over all their fields with
 * F# HashCompare helpers, and their shown hashes fold in the same fields. ProjectMetadataMode is a
 * tagged union: cases without data are shared static instances, while Modules, Groups and Tables
 * come from factory methods that take a dependency config.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace Morph.Engine
{
    internal static partial class ProjectMetadata
    {
        internal sealed partial class ParameterMetadataColumns : IEquatable<ParameterMetadataColumns>, IStructuralEquatable
        {
            /// <summary>
            /// Equality under the caller's comparer: a null or non-ParameterMetadataColumns
            /// argument gives false, then the seven columns are compared in declaration order,
            /// stopping at the first pair that differs.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comparer)
            {
                var other = obj as ParameterMetadataColumns;
                return other != null
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecu, other.ecu)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecv, other.ecv)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecw, other.ecw)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecx, other.ecx)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecy, other.ecy)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, ecz, other.ecz)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, eda, other.eda);
            }

            /// <summary>
            /// Builds a new array on each call with the seven columns in declaration order, ecu
            /// first and eda last; callers that index into the result depend on this order.
            /// </summary>
            internal ProtoColumn[] AsArray()
            {
                return new ProtoColumn[]
                {
                    ecu,
                    ecv,
                    ecw,
                    ecx,
                    ecy,
                    ecz,
                    eda
                };
            }

            /// <summary>
            /// Compares the same seven columns as the comparer overload but with F#'s
            /// equivalence-relation equality; this is the path Equals(object) takes.
            /// </summary>
            public bool Equals(ParameterMetadataColumns other)
            {
                return other != null
                    && HashCompare.GenericEqualityERIntrinsic(ecu, other.ecu)
                    && HashCompare.GenericEqualityERIntrinsic(ecv, other.ecv)
                    && HashCompare.GenericEqualityERIntrinsic(ecw, other.ecw)
                    && HashCompare.GenericEqualityERIntrinsic(ecx, other.ecx)
                    && HashCompare.GenericEqualityERIntrinsic(ecy, other.ecy)
                    && HashCompare.GenericEqualityERIntrinsic(ecz, other.ecz)
                    && HashCompare.GenericEqualityERIntrinsic(eda, other.eda);
            }

            public override bool Equals(object obj)
            {
                // The as cast turns an object of any other type into null, which the typed
                // overload answers with false.
                return Equals(obj as ParameterMetadataColumns);
            }
        }


        /// <summary>
        /// Column pair for dependency rows: Program holds a fixed row marker and Name holds the
        /// dependency's name.
        /// </summary>
        [Serializable]
        internal sealed class ProgramDependencyColumns : IEquatable<ProgramDependencyColumns>, IStructuralEquatable
        {
            internal ProgramDependencyColumns(ProtoColumn program, ProtoColumn name)
            {
                Program = program;
                Name = name;
            }

            internal ProtoColumn Program { get; }

            internal ProtoColumn Name { get; }

            public int GetHashCode(IEqualityComparer comparer)
            {
                // Fields fold in reverse of their Equals order, Name before Program; from 0, the
                // first step gives -1640531527 plus Name's hash, and the next step adds Program's
                // hash plus that value shifted left by 6 and right by 2, so swapping these lines
                // changes every hash.
                int hash = 0;
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, Name) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, Program) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                // Delegates to the comparer overload with F#'s default generic comparer, so the
                // hashing steps live in one place.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comparer)
            {
                // Null or another type gives false; otherwise Program, then Name, are compared
                // with the supplied comparer.
                var other = obj as ProgramDependencyColumns;
                return other != null
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, Program, other.Program)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, Name, other.Name);
            }

            /// Adds one record to this columns collection using the value in the given
            /// program dependency object.
            internal void AddRow(int i, ProgramDependency program_dependency)
            {
                // The row index and both columns go to the length check before anything is
                // appended, so it sees the columns as they were before this row; each column then
                // grows by exactly one value.
                insure_that_all_columns_match_length(i, AsArray());
                // Every row added here gets the fixed marker DEPENDENCY in Program whatever
                // dependency is passed; only Name comes from the argument.
                Program.Add("DEPENDENCY");
                Name.Add(program_dependency.Name);
            }

            /// <summary>
            /// Program comes before Name, and this is the order AddRow hands to the length check.
            /// </summary>
            internal ProtoColumn[] AsArray()
            {
                return new ProtoColumn[]
                {
                    Program,
                    Name
                };
            }

            public bool Equals(ProgramDependencyColumns other)
            {
                // Same two fields as the comparer overload, compared with F#'s
                // equivalence-relation equality.
                return other != null
                    && HashCompare.GenericEqualityERIntrinsic(Program, other.Program)
                    && HashCompare.GenericEqualityERIntrinsic(Name, other.Name);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ProgramDependencyColumns);
            }
        }


        /// <summary>
        /// Five columns describing a project file: its path, name and title, a chained command and
        /// a project dependency.
        /// </summary>
        [Serializable]
        internal sealed class ProjectMetadataColumns : IEquatable<ProjectMetadataColumns>, IStructuralEquatable
        {
            internal ProjectMetadataColumns(ProtoColumn file_path, ProtoColumn file_name, ProtoColumn file_title, ProtoColumn chained_command, ProtoColumn project_dependency)
            {
                this.file_path = file_path;
                this.file_name = file_name;
                this.file_title = file_title;
                this.chained_command = chained_command;
                this.project_dependency = project_dependency;
            }

            internal ProtoColumn file_path { get; }

            internal ProtoColumn file_name { get; }

            internal ProtoColumn file_title { get; }

            internal ProtoColumn chained_command { get; }

            internal ProtoColumn project_dependency { get; }

            public int GetHashCode(IEqualityComparer comparer)
            {
                // Hashes the five columns from project_dependency back to file_path, the reverse
                // of the constructor order, with the same shift-and-add step as
                // ProgramDependencyColumns.
                int hash = 0;
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, project_dependency) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, chained_command) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, file_title) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, file_name) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, file_path) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comparer)
            {
                var other = obj as ProjectMetadataColumns;
                // Null or another type gives false; columns are compared in constructor order and
                // the first mismatch ends the check.
                return other != null
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, file_path, other.file_path)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, file_name, other.file_name)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, file_title, other.file_title)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, chained_command, other.chained_command)
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, project_dependency, other.project_dependency);
            }

            /// <summary>
            /// Order matches the constructor parameters, file_path first and project_dependency
            /// last.
            /// </summary>
            internal ProtoColumn[] AsArray()
            {
                return new ProtoColumn[]
                {
                    file_path,
                    file_name,
                    file_title,
                    chained_command,
                    project_dependency
                };
            }

            public bool Equals(ProjectMetadataColumns other)
            {
                // Compares the same five columns with F#'s equivalence-relation equality.
                return other != null
                    && HashCompare.GenericEqualityERIntrinsic(file_path, other.file_path)
                    && HashCompare.GenericEqualityERIntrinsic(file_name, other.file_name)
                    && HashCompare.GenericEqualityERIntrinsic(file_title, other.file_title)
                    && HashCompare.GenericEqualityERIntrinsic(chained_command, other.chained_command)
                    && HashCompare.GenericEqualityERIntrinsic(project_dependency, other.project_dependency);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ProjectMetadataColumns);
            }
        }


        /// <summary>
        /// Settings for a metadata run: the data provider names, the mode, a verbosity flag and the
        /// data connectors.
        /// </summary>
        [Serializable]
        internal sealed class ProjectMetadataConfig : IEquatable<ProjectMetadataConfig>, IStructuralEquatable
        {
            internal ProjectMetadataConfig(string[] data_providers, ProjectMetadataMode mode, bool is_verbose, DataConnectorCollection connectors)
            {
                this.data_providers = data_providers;
                this.mode = mode;
                this.is_verbose = is_verbose;
                this.connectors = connectors;
            }

            internal string[] data_providers { get; }

            internal ProjectMetadataMode mode { get; }

            internal bool is_verbose { get; }

            internal DataConnectorCollection connectors { get; }

            public int GetHashCode(IEqualityComparer comparer)
            {
                int hash = 0;
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, connectors) + ((hash << 6) + (hash >> 2)));
                // The flag enters the hash as 1 for true and 0 for false.
                hash = -1640531527 + ((is_verbose ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                // The mode supplies its own structural hash, given the same comparer as the other
                // fields.
                hash = -1640531527 + (mode.GetHashCode(comparer) + ((hash << 6) + (hash >> 2)));
                // F# generic hashing treats the array structurally, hashing its elements rather
                // than its reference.
                hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comparer, data_providers) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comparer)
            {
                var other = obj as ProjectMetadataConfig;
                // data_providers is compared as an F# array, element by element, and mode through
                // its own structural Equals with the same comparer.
                return other != null
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, data_providers, other.data_providers)
                    && mode.Equals((object)other.mode, comparer)
                    && is_verbose == other.is_verbose
                    && HashCompare.GenericEqualityWithComparerIntrinsic(comparer, connectors, other.connectors);
            }

            public bool Equals(ProjectMetadataConfig other)
            {
                // Same four checks as the comparer overload, using the equivalence-relation
                // helpers for the array and connectors and mode's typed Equals.
                return other != null
                    && HashCompare.GenericEqualityERIntrinsic(data_providers, other.data_providers)
                    && mode.Equals(other.mode)
                    && is_verbose == other.is_verbose
                    && HashCompare.GenericEqualityERIntrinsic(connectors, other.connectors);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ProjectMetadataConfig);
            }
        }


        [Serializable]
        internal partial class ProjectMetadataMode : IEquatable<ProjectMetadataMode>, IStructuralEquatable, IComparable<ProjectMetadataMode>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case number: the Is properties test Tag against 0 for Minimal, 1 Simple, 2 Modules,
            /// 3 Groups, 4 Tables; the shared instances below carry 0, 1, 5 and 6.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// Cases without data are allocated once here and shared, so every Minimal obtained
            /// through the property is the same instance.
            /// </summary>
            internal static readonly ProjectMetadataMode UniqueMinimal = new ProjectMetadataMode(0);

            internal static readonly ProjectMetadataMode UniqueSimple = new ProjectMetadataMode(1);

            internal static readonly ProjectMetadataMode UniqueAgents = new ProjectMetadataMode(5);

            internal static readonly ProjectMetadataMode UniqueCase6 = new ProjectMetadataMode(6);

            internal ProjectMetadataMode(int tag)
            {
                _tag = tag;
            }

            internal static ProjectMetadataMode Minimal
            {
                get { return UniqueMinimal; }
            }

            internal bool IsMinimal
            {
                // Tests by tag number rather than by reference, so an instance built with tag 0
                // through the internal constructor also counts as Minimal.
                get { return Tag == 0; }
            }

            internal static ProjectMetadataMode Simple
            {
                get { return UniqueSimple; }
            }

            internal bool IsSimple
            {
                get { return Tag == 1; }
            }

            /// <summary>
            /// Config-carrying cases are created fresh on every call as Modules objects, unlike the
            /// shared singletons.
            /// </summary>
            internal static ProjectMetadataMode NewModules(ModuleDependenciesConfig config)
            {
                return new Modules(config);
            }

            internal bool IsModules
            {
                get { return Tag == 2; }
            }

            /// <summary>
            /// Each call builds a new Groups object holding the given config.
            /// </summary>
            internal static ProjectMetadataMode NewGroups(GroupDependenciesConfig config)
            {
                return new Groups(config);
            }

            internal bool IsGroups
            {
                get { return Tag == 3; }
            }

            /// <summary>
            /// Each call builds a new Tables object holding the given config.
            /// </summary>
            internal static ProjectMetadataMode NewTables(TableDependenciesConfig config)
            {
                return new Tables(config);
            }

            internal bool IsTables
            {
                get { return Tag == 4; }
            }

            /// <summary>
            /// Returns the shared instance created with tag 5.
            /// </summary>
            internal static ProjectMetadataMode Agents
            {
                get { return UniqueAgents; }
            }
        }
    }
}
