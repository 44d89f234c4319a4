#pragma warning disable 1591

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    using System;
    using Dapper;
    using Microsoft.FSharp.Core;

    /// <summary>Represents a row in the 'webSpace' table within the ConfigurationsDb database.</summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::Microsoft.FSharp.Core.CLIMutableAttribute]
    public sealed class WebSpaceRow : global::System.IEquatable<WebSpaceRow>, global::System.Collections.IStructuralEquatable, global::System.IComparable<WebSpaceRow>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>Maps to SQL column 'tenantId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string tenantId;
        /// <summary>
        /// Field position 0 in the record; the constructor takes its parameters in this same
        /// position order. TenantId is also the first key that CompareTo and the comparer-based
        /// Equals check inline before calling the helpers.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string TenantId
        {
            // DebuggerNonUserCode makes the debugger step over these trivial accessors under Just
            // My Code. The hidden backing field (DebuggerBrowsable Never) means only the property
            // appears in watch windows, avoiding a duplicate entry.
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.tenantId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.tenantId = value; }
        }

        /// <summary>Maps to SQL column 'webSpaceId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string webSpaceId;
        /// <summary>
        /// Position 1; WebSpaceId is not compared inline by this type, so its part in ordering and
        /// equality rests entirely with the RowOperations helpers.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string WebSpaceId
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.webSpaceId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.webSpaceId = value; }
        }

        /// <summary>Maps to SQL column 'externalWebSpaceId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string externalWebSpaceId;
        /// <summary>
        /// Position 2; a plain string, so a missing value is simply null, unlike the option-typed
        /// columns of WebTaskRow.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public string ExternalWebSpaceId
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.externalWebSpaceId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.externalWebSpaceId = value; }
        }

        /// <summary>Maps to SQL column 'spaceNameNormalized' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string spaceNameNormalized;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public string SpaceNameNormalized
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.spaceNameNormalized; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.spaceNameNormalized = value; }
        }

        /// <summary>Maps to SQL column 'webSpaceConfigurationXml' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string webSpaceConfigurationXml;
        /// <summary>
        /// Position 4; the configuration is held as raw XML text and is not parsed or validated
        /// anywhere in this type.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public string WebSpaceConfigurationXml
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.webSpaceConfigurationXml; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.webSpaceConfigurationXml = value; }
        }

        /// <summary>Maps to SQL column 'syncTag' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string syncTag;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public string SyncTag
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.syncTag; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.syncTag = value; }
        }

        /// <summary>Maps to SQL column 'syncDate' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate;
        /// <summary>
        /// Position 6; the only optional column of this row, typed as FSharpOption&lt;DateTime&gt;.
        /// At runtime None is represented by null, so a row built by the parameterless constructor
        /// starts with SyncDate as None.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public global::Microsoft.FSharp.Core.FSharpOption<DateTime> SyncDate
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.syncDate; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.syncDate = value; }
        }

        /// <summary>Maps to SQL column 'signature' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string signature;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public string Signature
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.signature; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.signature = value; }
        }

        /// <summary>Maps to SQL column 'documentRev' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string documentRev;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public string DocumentRev
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.documentRev; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.documentRev = value; }
        }

        /// <summary>Maps to SQL column 'lastUpdated' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal DateTime lastUpdated;
        /// <summary>
        /// Position 9, the last field; a non-optional DateTime, so a row created through the
        /// parameterless constructor holds default(DateTime) here until a setter runs.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
        public DateTime LastUpdated
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.lastUpdated; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.lastUpdated = value; }
        }

        // Note: the 'global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute' below ensures that the 'WebSpaceRow'
        // type will not be removed when consumed as a library being trimmed.

        [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.DbAccess.ConfigurationsDb.WebSpaceRow))]
        public WebSpaceRow(
            string tenantId,
            string webSpaceId,
            string externalWebSpaceId,
            string spaceNameNormalized,
            string webSpaceConfigurationXml,
            string syncTag,
            global::Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate,
            string signature,
            string documentRev,
            DateTime lastUpdated)
        { this.tenantId = tenantId; this.webSpaceId = webSpaceId; this.externalWebSpaceId = externalWebSpaceId; this.spaceNameNormalized = spaceNameNormalized; this.webSpaceConfigurationXml = webSpaceConfigurationXml; this.syncTag = syncTag; this.syncDate = syncDate; this.signature = signature; this.documentRev = documentRev; this.lastUpdated = lastUpdated; }

        /// <summary>
        /// Leaves every string field null, SyncDate as None and LastUpdated at default(DateTime). A
        /// mapper that uses this constructor must set each property afterwards or the row stays in
        /// this empty state.
        /// </summary>
        public WebSpaceRow() { }
        /// <summary>
        /// Formats the row with the F# "%+A" structured printer, which lists every field by name
        /// with its value. The result is for display only and is not a stable serialization format.
        /// </summary>
        public override string ToString() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<WebSpaceRow, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<WebSpaceRow, string>, global::Microsoft.FSharp.Core.Unit, string, string, WebSpaceRow>("%+A")).Invoke(this); }

        /// <summary>
        /// Orders rows by tenantId first, then defers to CompareWebSpaceRowRest, passing the
        /// tenantId result so far along with both rows.
        /// </summary>
        public int CompareTo(WebSpaceRow obj)
        {
            // A null receiver sorts before any non-null row, and two nulls compare equal (0); a
            // null argument sorts after this row (1).
            if (this == null) return (obj == null) ? 0 : (-1);
            if (obj == null) return 1;
            // Ordinal comparison works on UTF-16 code units with no culture or case folding, so
            // "a" (97) versus "B" (66) gives a positive result, and a null tenantId sorts before
            // any non-null one.
            int result = string.CompareOrdinal(this.tenantId, obj.tenantId);
            // Only a negative tenantId result returns at once; a zero or positive result is
            // forwarded to the helper, which then decides the returned value.
            return (result < 0) ? result : global::AuthorizationStateMachines.RowOperations.CompareWebSpaceRowRest(this, obj, result, null);
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for an object of another type, while a null
        /// argument passes the cast and then yields 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj) { return this.CompareTo((WebSpaceRow)obj); }
        /// <summary>
        /// Same sequence as the typed CompareTo, but the caller's comparer is handed on to the
        /// helper so structural comparisons (for example, inside F# collections) use it for the
        /// remaining fields.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            WebSpaceRow y = (WebSpaceRow)obj;
            if (this == null) return (y == null) ? 0 : (-1);
            if (y == null) return 1;
            int result = string.CompareOrdinal(this.tenantId, y.tenantId);
            // A negative ordinal tenantId result returns directly; any other value goes to
            // CompareWebSpaceRowRestWithComparer along with comp.
            return (result < 0) ? result : global::AuthorizationStateMachines.RowOperations.CompareWebSpaceRowRestWithComparer(comp, this, y, result, null);
        }

        /// <summary>
        /// The whole hash, tenantId included, is computed by the helper with the supplied comparer;
        /// a null receiver hashes to 0.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) { return (this == null) ? 0 : global::AuthorizationStateMachines.RowOperations.HashWebSpaceRow(comp, this, null); }
        /// <summary>
        /// The parameterless overload uses the F# generic equality comparer, so Dictionary and
        /// HashSet see the same hash as F# structural hashing would.
        /// </summary>
        public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
        public bool Equals(WebSpaceRow obj, global::System.Collections.IEqualityComparer comp)
        {
            // The tenantId check uses string.Equals, which is ordinal and case-sensitive, so
            // "Acme" and "acme" are different tenants; only rows that match on it reach the helper
            // for the remaining fields.
            return (this == null) ? (obj == null) : (obj != null && string.Equals(this.tenantId, obj.tenantId) && global::AuthorizationStateMachines.RowOperations.EqualsWebSpaceRowRestWithComparer(this, obj, comp, null));
        }

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            WebSpaceRow y;
            // Using 'as' makes an object of any other type, or null, simply unequal (false)
            // instead of throwing, unlike the CompareTo(object) cast.
            return ((y = obj as WebSpaceRow) != null) && this.Equals(y, comp);
        }

        /// <summary>
        /// Unlike the comparer overload, this one does no tenantId check of its own and passes both
        /// rows straight to EqualsWebSpaceRowRest once the nulls are handled.
        /// </summary>
        public bool Equals(WebSpaceRow obj) { return (this == null) ? (obj == null) : (obj != null && global::AuthorizationStateMachines.RowOperations.EqualsWebSpaceRowRest(this, obj, null)); }
        public sealed override bool Equals(object obj)
        {
            WebSpaceRow y;
            // Routes object equality through the typed overload above, so Equals(object) and
            // Equals(WebSpaceRow) agree on every non-null WebSpaceRow.
            return ((y = obj as WebSpaceRow) != null) && this.Equals(y);
        }
    }

    /// <summary>Represents a row in the 'webTask' table within the ConfigurationsDb database.</summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    [global::Microsoft.FSharp.Core.CLIMutableAttribute]
    public sealed class WebTaskRow : global::System.IEquatable<WebTaskRow>, global::System.Collections.IStructuralEquatable, global::System.IComparable<WebTaskRow>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>Maps to SQL column 'webTaskId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string webTaskId;
        /// <summary>
        /// Position 0 and the primary sort key; CompareTo and both typed Equals overloads check
        /// WebTaskId before any other field.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string WebTaskId
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.webTaskId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.webTaskId = value; }
        }

        /// <summary>Maps to SQL column 'webSpaceId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string webSpaceId;
        /// <summary>
        /// Position 1; the second inline key, compared only when the two WebTaskId values are
        /// ordinally equal.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string WebSpaceId
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.webSpaceId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.webSpaceId = value; }
        }

        /// <summary>Maps to SQL column 'externalWebTaskId' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Core.FSharpOption<string> externalWebTaskId;
        /// <summary>
        /// Position 2; optional, with None stored as null. It is the third inline key in CompareTo
        /// and in the comparer-based Equals.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public global::Microsoft.FSharp.Core.FSharpOption<string> ExternalWebTaskId
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.externalWebTaskId; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.externalWebTaskId = value; }
        }

        /// <summary>Maps to SQL column 'project' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Core.FSharpOption<string> project;
        /// <summary>
        /// Position 3; an optional column, so a null written by a mapper reads back as None rather
        /// than as an empty string.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public global::Microsoft.FSharp.Core.FSharpOption<string> Project
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.project; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.project = value; }
        }

        /// <summary>Maps to SQL column 'nameNormalized' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string nameNormalized;
        /// <summary>
        /// Position 4; unlike the optional columns around it, a missing value here is a plain null
        /// string.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public string NameNormalized
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.nameNormalized; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.nameNormalized = value; }
        }

        /// <summary>Maps to SQL column 'projectMeta' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Core.FSharpOption<string> projectMeta;
        /// <summary>
        /// Position 5; optional in the same way as Project, with None stored as null.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public global::Microsoft.FSharp.Core.FSharpOption<string> ProjectMeta
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.projectMeta; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.projectMeta = value; }
        }

        /// <summary>Maps to SQL column 'syncTag' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string syncTag;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public string SyncTag
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.syncTag; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.syncTag = value; }
        }

        /// <summary>Maps to SQL column 'syncDate' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate;
        /// <summary>
        /// Position 7; same representation as WebSpaceRow.SyncDate, with None held as null.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public global::Microsoft.FSharp.Core.FSharpOption<DateTime> SyncDate
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.syncDate; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.syncDate = value; }
        }

        /// <summary>Maps to SQL column 'webTaskConfigurationXml' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string webTaskConfigurationXml;
        /// <summary>
        /// Position 8; raw XML text, neither parsed nor checked by this type.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public string WebTaskConfigurationXml
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.webTaskConfigurationXml; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.webTaskConfigurationXml = value; }
        }

        /// <summary>Maps to SQL column 'signature' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string signature;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
        public string Signature
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.signature; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.signature = value; }
        }

        /// <summary>Maps to SQL column 'documentRev' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string documentRev;
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
        public string DocumentRev
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.documentRev; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.documentRev = value; }
        }

        /// <summary>Maps to SQL column 'lastUpdated' in the database.</summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal DateTime lastUpdated;
        /// <summary>
        /// Position 11, the last field; a non-optional DateTime that stays at default(DateTime)
        /// after the parameterless constructor.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
        public DateTime LastUpdated
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this.lastUpdated; }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set { this.lastUpdated = value; }
        }

        // Note: the 'global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute' below ensures that the 'WebTaskRow'
        // type will not be removed when consumed as a library being trimmed.

        [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Morph.Server.FSLogic.DbAccess.ConfigurationsDb.WebTaskRow))]
        public WebTaskRow(
            string webTaskId,
            string webSpaceId,
            global::Microsoft.FSharp.Core.FSharpOption<string> externalWebTaskId,
            global::Microsoft.FSharp.Core.FSharpOption<string> project,
            string nameNormalized,
            global::Microsoft.FSharp.Core.FSharpOption<string> projectMeta,
            string syncTag,
            global::Microsoft.FSharp.Core.FSharpOption<DateTime> syncDate,
            string webTaskConfigurationXml,
            string signature,
            string documentRev,
            DateTime lastUpdated)
        { this.webTaskId = webTaskId; this.webSpaceId = webSpaceId; this.externalWebTaskId = externalWebTaskId; this.project = project; this.nameNormalized = nameNormalized; this.projectMeta = projectMeta; this.syncTag = syncTag; this.syncDate = syncDate; this.webTaskConfigurationXml = webTaskConfigurationXml; this.signature = signature; this.documentRev = documentRev; this.lastUpdated = lastUpdated; }

        /// <summary>
        /// Produces a row with all strings null, every option None and LastUpdated at its default,
        /// ready for a mapper to set the properties one by one.
        /// </summary>
        public WebTaskRow() { }
        /// <summary>
        /// Prints every field by name through F# "%+A" formatting, with option fields shown as None
        /// or Some(...).
        /// </summary>
        public override string ToString() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<WebTaskRow, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<WebTaskRow, string>, global::Microsoft.FSharp.Core.Unit, string, string, WebTaskRow>("%+A")).Invoke(this); }

        /// <summary>
        /// Compares three leading keys inline in order: webTaskId, then webSpaceId, then
        /// externalWebTaskId. Any later fields are left to CompareWebTaskRowRest.
        /// </summary>
        public int CompareTo(WebTaskRow obj)
        {
            // Null handling matches WebSpaceRow: a null receiver is less than a non-null row and
            // equal to null, and a null argument gives 1.
            if (this == null) return (obj == null) ? 0 : (-1);
            if (obj == null) return 1;
            // For example, webTaskId "t1" against "t2" returns a negative value at once; only
            // identical ids fall through to the webSpaceId step.
            int result = string.CompareOrdinal(this.webTaskId, obj.webTaskId);
            if (result != 0) return result;
            result = string.CompareOrdinal(this.webSpaceId, obj.webSpaceId);
            if (result != 0) return result;
            // F# generic comparison of options sorts None before any Some value and compares the
            // wrapped strings when both are Some, so None versus Some "x" is negative.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(LanguagePrimitives.GenericComparer, this.externalWebTaskId, obj.externalWebTaskId);
            // A negative externalWebTaskId result returns here; zero or positive is forwarded to
            // the helper together with both rows.
            return (result < 0) ? result : global::AuthorizationStateMachines.RowOperations.CompareWebTaskRowRest(this, obj, result, null);
        }

        /// <summary>
        /// Same casting rules as WebSpaceRow: a foreign type throws InvalidCastException, while
        /// null yields 1.
        /// </summary>
        public int CompareTo(object obj) { return this.CompareTo((WebTaskRow)obj); }
        /// <summary>
        /// Follows the same three-key chain as the typed CompareTo, but with the caller's comparer
        /// instead of the default generic comparer.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            WebTaskRow y = (WebTaskRow)obj;
            if (this == null) return (y == null) ? 0 : (-1);
            if (y == null) return 1;
            int result = string.CompareOrdinal(this.webTaskId, y.webTaskId);
            if (result != 0) return result;
            result = string.CompareOrdinal(this.webSpaceId, y.webSpaceId);
            if (result != 0) return result;
            // The option comparison here uses comp, so a custom structural comparer affects the
            // externalWebTaskId step as well as the helper call below.
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.externalWebTaskId, y.externalWebTaskId);
            return (result < 0) ? result : global::AuthorizationStateMachines.RowOperations.CompareWebTaskRowRestWithComparer(comp, this, y, result, null);
        }

        /// <summary>
        /// The helper computes the full hash with the given comparer; a null receiver gives 0.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) { return (this == null) ? 0 : global::AuthorizationStateMachines.RowOperations.HashWebTaskRow(comp, this, null); }
        /// <summary>
        /// Delegates to the comparer overload with the F# generic equality comparer, keeping .NET
        /// hashing in step with F# structural hashing.
        /// </summary>
        public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
        public bool Equals(WebTaskRow obj, global::System.Collections.IEqualityComparer comp)
        {
            // The checks short-circuit in order, so a webTaskId mismatch returns false before
            // webSpaceId, the option comparison or the helper run. Option equality treats None
            // equal only to None, and Some values are compared through comp.
            return (this == null) ? (obj == null) : (obj != null
                && string.Equals(this.webTaskId, obj.webTaskId)
                && string.Equals(this.webSpaceId, obj.webSpaceId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Core.FSharpOption<string>>(comp, this.externalWebTaskId, obj.externalWebTaskId)
                && global::AuthorizationStateMachines.RowOperations.EqualsWebTaskRowRestWithComparer(this, obj, comp, null));
        }

        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            WebTaskRow y;
            // A non-WebTaskRow object or null returns false without throwing.
            return ((y = obj as WebTaskRow) != null) && this.Equals(y, comp);
        }

        /// <summary>
        /// Checks webTaskId and webSpaceId ordinally here and leaves externalWebTaskId and every
        /// later field to EqualsWebTaskRowRest.
        /// </summary>
        public bool Equals(WebTaskRow obj) { return (this == null) ? (obj == null) : (obj != null && string.Equals(this.webTaskId, obj.webTaskId) && string.Equals(this.webSpaceId, obj.webSpaceId) && global::AuthorizationStateMachines.RowOperations.EqualsWebTaskRowRest(this, obj, null)); }
        public sealed override bool Equals(object obj)
        {
            WebTaskRow y;
            // Object equality goes through the typed Equals, so the two overloads give the same
            // answer for any WebTaskRow argument.
            return ((y = obj as WebTaskRow) != null) && this.Equals(y);
        }
    }
}
