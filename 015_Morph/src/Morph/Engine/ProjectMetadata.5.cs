/*
 * Defines the union cases and records that describe a project's dependencies and the columns those
 * dependencies are written into. Each DependencyInfo case wraps one dependency and passes its case
 * tag to the base constructor; the Table and Group cases also carry a flag.
 * FileFoldersDependencyColumns holds three ProtoColumn references and, on each AddPathRow call,
 * turns a PathDependency into a path string and appends one entry to every column.
 * GroupDependenciesConfig is a record of five switches with field-by-field equality, hashing and
 * ordering. GroupDependencyColumns pairs two more columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Engine {
    internal static partial class ProjectMetadata {

        internal abstract partial class DependencyInfo : IEquatable<ProjectMetadata.DependencyInfo>, IStructuralEquatable {
            /// <summary>
            /// Union case with tag 0 that wraps a CallDependency. The tag passed to base matches
            /// the first number in the CompilationMapping on Item.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class CallInfo : DependencyInfo {
                /// <summary>
                /// Backing field for Item. It is hidden from the debugger, so the debugger shows
                /// the property instead.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly CallDependency item;
                [DebuggerNonUserCode]
                internal CallInfo(CallDependency item) : base(0) {
                    this.item = item;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                internal CallDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return item;
                    }
                }
            }
            /// <summary>
            /// Union case with tag 1 that wraps a ConnectorDependency.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ConnectorInfo : DependencyInfo {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly ConnectorDependency item;
                [DebuggerNonUserCode]
                internal ConnectorInfo(ConnectorDependency item) : base(1) {
                    this.item = item;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                internal ConnectorDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return item;
                    }
                }
            }
            /// <summary>
            /// Union case with tag 4. Unlike the single-item cases it has two fields: the
            /// dependency at field index 0 and a flag at field index 1.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class GroupInfo : DependencyInfo {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly GroupDependency _dep;
                /// <summary>
                /// The flag is stored as _isDependent but is read through the property
                /// IsReferenced, so callers see only the property name.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly bool _isDependent;
                [DebuggerNonUserCode]
                internal GroupInfo(GroupDependency _dep, bool _isDependent) : base(4) {
                    this._dep = _dep;
                    this._isDependent = _isDependent;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
                internal GroupDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return _dep;
                    }
                }
                /// <summary>
                /// Field index 1 of case 4. It returns the value passed to the constructor as
                /// _isDependent.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
                internal bool IsReferenced {
                    [DebuggerNonUserCode]
                    get {
                        return _isDependent;
                    }
                }
            }
            /// <summary>
            /// Union case with tag 2 that wraps a PathDependency. This is the kind of dependency
            /// that FileFoldersDependencyColumns.AddPathRow turns into column values.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class PathInfo : DependencyInfo {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly PathDependency item;
                [DebuggerNonUserCode]
                internal PathInfo(PathDependency item) : base(2) {
                    this.item = item;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                internal PathDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return item;
                    }
                }
            }
            /// <summary>
            /// Union case with tag 5 that wraps a ProgramDependency. The tags do not follow
            /// declaration order: Call is 0, Connector 1, Path 2, Table 3, Group 4 and Program 5.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ProgramInfo : DependencyInfo {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly ProgramDependency item;
                [DebuggerNonUserCode]
                internal ProgramInfo(ProgramDependency item) : base(5) {
                    this.item = item;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                internal ProgramDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return item;
                    }
                }
            }
            /// <summary>
            /// Union case with tag 3. It has the same two-field shape as GroupInfo: a
            /// TableDependency plus a flag read through IsReferenced.
            /// </summary>
            [Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class TableInfo : DependencyInfo {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly TableDependency _dep;
                [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly bool _isDependent;
                [DebuggerNonUserCode]
                internal TableInfo(TableDependency _dep, bool _isDependent) : base(3) {
                    this._dep = _dep;
                    this._isDependent = _isDependent;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                internal TableDependency Item {
                    [DebuggerNonUserCode]
                    get {
                        return _dep;
                    }
                }
                /// <summary>
                /// Field index 1 of case 3. It returns the flag given to the constructor as
                /// _isDependent.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
                internal bool IsReferenced {
                    [DebuggerNonUserCode]
                    get {
                        return _isDependent;
                    }
                }
            }
        }

        /// <summary>
        /// Record of three parallel columns fed by AddPathRow. Rows stay aligned because each call
        /// writes one entry to every column, either a value or an AddNothing entry. Equality and
        /// hashing compare the three column objects through F# generic comparers.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class FileFoldersDependencyColumns : IEquatable<FileFoldersDependencyColumns>, IStructuralEquatable {
            /// <summary>
            /// Gets one of two marker values per row. The marker tells whether the path in that row
            /// is a folder or a file.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ProtoColumn colFolders;
            /// <summary>
            /// Holds the path string for file rows and an AddNothing entry for folder rows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ProtoColumn colFiles;
            /// <summary>
            /// Holds the path string for folder rows and an AddNothing entry for file rows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ProtoColumn colPaths;

            /// <summary>
            /// The argument order matches ToArray and the CompilationMapping indices: folders 0,
            /// files 1, paths 2.
            /// </summary>
            internal FileFoldersDependencyColumns(ProtoColumn colFolders, ProtoColumn colFiles, ProtoColumn colPaths) {
                this.colFolders = colFolders;
                this.colFiles = colFiles;
                this.colPaths = colPaths;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal ProtoColumn ColFolders {
                get {
                    return colFolders;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal ProtoColumn ColFiles {
                get {
                    return colFiles;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal ProtoColumn ColPaths {
                get {
                    return colPaths;
                }
            }
            /// <summary>
            /// Formats the record with F#'s printf machinery, using a format string obtained from
            /// fp.cja. GroupDependenciesConfig.ToString passes the same id to fp.cja.
            /// </summary>
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FileFoldersDependencyColumns, string>>(
                    new PrintfFormat<FSharpFunc<FileFoldersDependencyColumns, string>, Unit, string, string, FileFoldersDependencyColumns>(fp.cja(-1604462969))).Invoke(this);
            }
            /// <summary>
            /// Mixes the three field hashes in reverse declaration order: paths, then files, then
            /// folders. Each step adds a fixed constant, the field's hash under comp, and the
            /// running value shifted left by 6 plus shifted right by 2. It reads the same three
            /// fields Equals compares, so equal records hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int i = 0;
                    i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, colPaths) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, colFiles) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, colFolders) + ((i << 6) + (i >> 2)));
                    return i;
                }
                return 0;
            }
            public override int GetHashCode() {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// Structural equality using the caller's comparer. It returns true only when obj is a
            /// FileFoldersDependencyColumns and the folders, files and paths columns each match,
            /// checked in that order. A null obj or an obj of another type gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) {
                if (this != null) {
                    FileFoldersDependencyColumns testColumn = obj as FileFoldersDependencyColumns;
                    if (testColumn != null) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, colFolders, testColumn.colFolders)) {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, colFiles, testColumn.colFiles)) {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, colPaths, testColumn.colPaths)) {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            [CompilationArgumentCounts(new int[] {1, 1})]
            internal void AddPathRow(int _PKVal, PathDependency curPath) {
                FileFoldersDependencyColumns fileFoldersDependencyColumns = this;
                ProjectMetadata.dwr(_PKVal, fileFoldersDependencyColumns.ToArray());
                string name;
                // Each part is rendered by its type. Param values go through
                // ContractsUtil.ParameterName, Column values through ContractsUtil.ColumnName, and
                // any other type uses ConfigValue as written.
                if (curPath.PathInfo.FirstPartDefinition.Type == PathDefinitionType.Param) {
                    name = ContractsUtil.ParameterName(curPath.PathInfo.FirstPartDefinition.ConfigValue);
                }
                else if (curPath.PathInfo.FirstPartDefinition.Type == PathDefinitionType.Column) {
                    name = ContractsUtil.ColumnName(curPath.PathInfo.FirstPartDefinition.ConfigValue);
                }
                else {
                    name = curPath.PathInfo.FirstPartDefinition.ConfigValue;
                }
                string str1 = name;
                string str2;
                // A definition with no second part yields an empty string here, so the joining
                // step below returns the first part alone.
                if (object.ReferenceEquals(curPath.PathInfo.SecondPartDefinition, null)) {
                    str2 = string.Empty;
                }
                else if (curPath.PathInfo.SecondPartDefinition.Type == PathDefinitionType.Param) {
                    str2 = ContractsUtil.ParameterName(curPath.PathInfo.SecondPartDefinition.ConfigValue);
                }
                else {
                    if (curPath.PathInfo.SecondPartDefinition.Type != PathDefinitionType.Column) {
                        str2 = curPath.PathInfo.SecondPartDefinition.ConfigValue;
                    }
                    else {
                        str2 = ContractsUtil.ColumnName(curPath.PathInfo.SecondPartDefinition.ConfigValue);
                    }
                }
                string str3 = str2;
                string str4;
                // When the second part is null or empty, no separator is inserted and str4 equals
                // str1.
                if (string.IsNullOrEmpty(str3)) {
                    str4 = str1 + str3;
                }
                else {
                    string str5 = str1;
                    // The separator is one of two fp.cja strings. If either part already contains
                    // the first string, that string is the joiner; otherwise the second one is.
                    // For example, parts A and B that both lack the first string are joined with
                    // the second string.
                    string msg = str5.Contains(fp.cja(-1604460055)) || str3.Contains(fp.cja(-1604460055)) ? fp.cja(-1604460055) : fp.cja(-1604462849);
                    str4 = string.Concat(str5, msg, str3);
                }
                string str = str4;
                // Folder paths go to ColPaths and file paths to ColFiles. ColFolders gets the
                // marker for whichever case applied, so each of the three columns gains exactly
                // one entry per call.
                if (curPath.PathInfo.IsFolder) {
                    colFolders.Add(fp.cja(-1604470550));
                    colPaths.Add(str);
                    colFiles.AddNothing();
                }
                else {
                    colFolders.Add(fp.cja(-1604470529));
                    colPaths.AddNothing();
                    colFiles.Add(str);
                }
            }
            /// <summary>
            /// Builds a new array on each call, holding the three column references in the order
            /// folders, files, paths. AddPathRow passes this array to ProjectMetadata.dwr.
            /// </summary>
            internal ProtoColumn[] ToArray() {
                return new ProtoColumn[3] {
                    colFolders,
                    colFiles,
                    colPaths
                };
            }
            /// <summary>
            /// Typed equality using F#'s ER generic equality intrinsic rather than a supplied
            /// comparer. It compares folders, files, then paths, and the first mismatch gives
            /// false.
            /// </summary>
            public bool Equals(FileFoldersDependencyColumns obj) {
                if (this != null) {
                    if (obj != null) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(colFolders, obj.colFolders)) {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(colFiles, obj.colFiles)) {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(colPaths, obj.colPaths)) {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Returns false for null or for any object that is not a FileFoldersDependencyColumns;
            /// otherwise it calls the typed Equals.
            /// </summary>
            public override bool Equals(object obj) {
                FileFoldersDependencyColumns dependencyColumns = obj as FileFoldersDependencyColumns;
                if (dependencyColumns != null)
                    return Equals(dependencyColumns);
                return false;
            }
        }

        /// <summary>
        /// Record of five switches, exposed through get-only properties. Ordering and equality
        /// check the switches in declaration order, while hashing walks them in reverse.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class GroupDependenciesConfig : IEquatable<GroupDependenciesConfig>, IStructuralEquatable, IComparable<GroupDependenciesConfig>, IComparable, IStructuralComparable {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool addGroups;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool addSteps;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool addPaths;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool addTables;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal bool addCrossProcess;

            /// <summary>
            /// Stores the arguments as given and rejects no combination, so all 32 settings can be
            /// represented.
            /// </summary>
            internal GroupDependenciesConfig(bool addGroups, bool addSteps, bool addPaths, bool addTables, bool addCrossProcess) {
                this.addGroups = addGroups;
                this.addSteps = addSteps;
                this.addPaths = addPaths;
                this.addTables = addTables;
                this.addCrossProcess = addCrossProcess;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal bool AddGroups {
                get {
                    return addGroups;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal bool AddSteps {
                get {
                    return addSteps;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal bool AddPaths {
                get {
                    return addPaths;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            internal bool AddTables {
                get {
                    return addTables;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            internal bool AddCrossProcess {
                get {
                    return addCrossProcess;
                }
            }
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<GroupDependenciesConfig, string>>(
                    new PrintfFormat<FSharpFunc<GroupDependenciesConfig, string>, Unit, string, string, GroupDependenciesConfig>(fp.cja(-1604462969))).Invoke(this);
            }
            /// <summary>
            /// Compares the switches in declaration order (groups, steps, paths, tables,
            /// cross-process) and returns at the first difference, with false sorting before true.
            /// Example: this = (true,false,true,true,true) and obj = (true,true,false,false,false).
            /// Groups tie, steps give -1, so the result is -1 no matter what the later switches
            /// hold.
            /// </summary>
            public int CompareTo(GroupDependenciesConfig obj) {
                if (this != null) {
                    if (obj != null) {
                        int num1 = !addGroups ? (obj.addGroups ? -1 : 0) : (obj.addGroups ? 0 : 1);
                        if (num1 != 0)
                            return num1;
                        int num2 = !addSteps ? (obj.addSteps ? -1 : 0) : (obj.addSteps ? 0 : 1);
                        if (num2 != 0)
                            return num2;
                        int num3 = !addPaths ? (obj.addPaths ? -1 : 0) : (obj.addPaths ? 0 : 1);
                        if (num3 != 0)
                            return num3;
                        int num4 = !addTables ? (obj.addTables ? -1 : 0) : (obj.addTables ? 0 : 1);
                        if (num4 != 0)
                            return num4;
                        int num5 = !addCrossProcess ? (obj.addCrossProcess ? -1 : 0) : (obj.addCrossProcess ? 0 : 1);
                        if (num5 != 0)
                            return num5;
                        return 0;
                    }
                    // A non-null instance sorts after a null argument.
                    return 1;
                }
                return obj == null ? 0 : -1;
            }
            /// <summary>
            /// Casts obj directly, so obj must be null or a GroupDependenciesConfig; any other type
            /// makes the cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) {
                return this.CompareTo((GroupDependenciesConfig) obj);
            }
            /// <summary>
            /// Does not use comp. The conditions are written inverted, but every pair of booleans
            /// gives the same -1, 0 or 1 as the typed CompareTo. For example, false against true
            /// gives -1 in both.
            /// </summary>
            public int CompareTo(object obj, IComparer comp) {
                GroupDependenciesConfig dependenciesConfig = (GroupDependenciesConfig) obj;
                if (this != null) {
                    if ((GroupDependenciesConfig) obj != null) {
                        int num1 = !addGroups ? (!dependenciesConfig.addGroups ? 0 : -1) : (!dependenciesConfig.addGroups ? 1 : 0);
                        if (num1 != 0)
                            return num1;
                        int num2 = !addSteps ? (!dependenciesConfig.addSteps ? 0 : -1) : (!dependenciesConfig.addSteps ? 1 : 0);
                        if (num2 != 0)
                            return num2;
                        int num3 = !addPaths ? (!dependenciesConfig.addPaths ? 0 : -1) : (!dependenciesConfig.addPaths ? 1 : 0);
                        if (num3 != 0)
                            return num3;
                        int num4 = !addTables ? (!dependenciesConfig.addTables ? 0 : -1) : (!dependenciesConfig.addTables ? 1 : 0);
                        if (num4 != 0)
                            return num4;
                        int num5 = !addCrossProcess ? (!dependenciesConfig.addCrossProcess ? 0 : -1) : (!dependenciesConfig.addCrossProcess ? 1 : 0);
                        if (num5 != 0)
                            return num5;
                        return 0;
                    }
                    return 1;
                }
                return (GroupDependenciesConfig) obj == null ? 0 : -1;
            }
            /// <summary>
            /// Feeds each switch in as 0 or 1, starting with addCrossProcess and ending with
            /// addGroups. Starting from i = 0, a true addCrossProcess makes the first step the
            /// constant plus 1. Each later step adds the constant, the next bit, and (i &lt;&lt; 6)
            /// + (i &gt;&gt; 2) of the previous value.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (this != null) {
                    int i = 0;
                    i = -1640531527 + ((addCrossProcess ? 1 : 0) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + ((addTables ? 1 : 0) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + ((addPaths ? 1 : 0) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + ((addSteps ? 1 : 0) + ((i << 6) + (i >> 2)));
                    i = -1640531527 + ((addGroups ? 1 : 0) + ((i << 6) + (i >> 2)));
                    return i;
                }
                return 0;
            }
            public override int GetHashCode() {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// Structural overload that does not use comp, because the booleans are compared with
            /// ==. For any non-null argument it gives the same result as the typed Equals.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) {
                if (this != null) {
                    GroupDependenciesConfig dependenciesConfig = obj as GroupDependenciesConfig;
                    if (dependenciesConfig != null) {
                        if (this.addGroups == dependenciesConfig.addGroups) {
                            if (this.addSteps == dependenciesConfig.addSteps) {
                                if (this.addPaths == dependenciesConfig.addPaths) {
                                    if (this.addTables == dependenciesConfig.addTables) {
                                        if (this.addCrossProcess == dependenciesConfig.addCrossProcess) {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Returns true only when all five switches match; a null obj gives false.
            /// </summary>
            public bool Equals(GroupDependenciesConfig obj) {
                if (this != null) {
                    if (obj != null) {
                        if (this.addGroups == obj.addGroups) {
                            if (this.addSteps == obj.addSteps) {
                                if (this.addPaths == obj.addPaths) {
                                    if (this.addTables == obj.addTables) {
                                        if (this.addCrossProcess == obj.addCrossProcess) {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Returns false for null or for any other type instead of throwing, unlike
            /// CompareTo(object), which casts.
            /// </summary>
            public override bool Equals(object obj) {
                GroupDependenciesConfig dependenciesConfig = obj as GroupDependenciesConfig;
                if (dependenciesConfig != null)
                    return this.Equals(dependenciesConfig);
                return false;
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed partial class GroupDependencyColumns : IEquatable<GroupDependencyColumns>, IStructuralEquatable {
            /// <summary>
            /// Record holding two ProtoColumn references set by the constructor. They are exposed
            /// unchanged at field indices 0 and 1 through get-only properties.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ProtoColumn colDependencyKey;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ProtoColumn colIsDependentDependencyType;

            /// <summary>
            /// Stores both column references as given, with no checks. The argument order matches
            /// the field indices: key column 0, the other column 1.
            /// </summary>
            internal GroupDependencyColumns(ProtoColumn colDependencyKey, ProtoColumn colIsDependentDependencyType) {
                this.colDependencyKey = colDependencyKey;
                this.colIsDependentDependencyType = colIsDependentDependencyType;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal ProtoColumn ColDependencyKey {
                get {
                    return colDependencyKey;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal ProtoColumn ColIsDependentDependencyType {
                get {
                    return colIsDependentDependencyType;
                }
            }
        }
    }
}
