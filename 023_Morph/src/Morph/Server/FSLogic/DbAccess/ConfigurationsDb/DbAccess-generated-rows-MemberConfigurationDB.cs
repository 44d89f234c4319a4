/*
 * Defines two mutable F# record types for configuration-database rows: a license assignment that
 * ties a space to a pack, and a webhook endpoint binding that ties a tenant endpoint to a space
 * task. Each row has a positional constructor and a parameterless one, so it can be built directly
 * or filled property by property by a mapper. Each row's typed Equals and CompareTo do the real
 * work. The object and comparer-taking overloads cast their argument and forward to them, and
 * hashing and the later comparison steps are passed to RowOperations. Both types compare and order
 * by value, field by field, in declaration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.FSharp.Core;

using AuthorizationStateMachines;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// One assignment of a named pack to a named space. It has two required timestamps, and its
    /// token-issue time, activity time and tags are optional, using FSharpOption where null means
    /// None.
    /// </summary>
    [Serializable]
    [CLIMutable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class AdvancedSpaceLicenseAssignmentRow : IEquatable<AdvancedSpaceLicenseAssignmentRow>, IComparable<AdvancedSpaceLicenseAssignmentRow>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string idValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime lastUpdatedValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string rowVersionValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string spaceNameValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string packNameValue;

        /// <summary>
        /// Optional values use FSharpOption, so a null here is read as None rather than as a
        /// missing row.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastTokenIssueTimeValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<DateTime> lastActivityValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> tagsValue;

        /// <summary>
        /// The index is the field's position in the record. F# record reflection and the positional
        /// constructor follow this order, so renumbering or reordering these changes how the record
        /// is built and printed.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Id { get => idValue; set => idValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DateTime LastUpdated { get => lastUpdatedValue; set => lastUpdatedValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string RowVersion { get => rowVersionValue; set => rowVersionValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string SpaceName { get => spaceNameValue; set => spaceNameValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string PackName { get => packNameValue; set => packNameValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<DateTime> LastTokenIssueTime { get => lastTokenIssueTimeValue; set => lastTokenIssueTimeValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<DateTime> LastActivity { get => lastActivityValue; set => lastActivityValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public FSharpOption<string> Tags { get => tagsValue; set => tagsValue = value; }

        /// <summary>
        /// DynamicDependency tells the trimmer to keep every field and property of this type
        /// whenever the constructor is kept. Mappers that set the properties by reflection then
        /// still find them in a trimmed build.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(AdvancedSpaceLicenseAssignmentRow))]
        public AdvancedSpaceLicenseAssignmentRow(string id, DateTime lastUpdated, string rowVersion, string spaceName, string packName, FSharpOption<DateTime> lastTokenIssueTime, FSharpOption<DateTime> lastActivity, FSharpOption<string> tags)
        {
            Id = id;
            LastUpdated = lastUpdated;
            RowVersion = rowVersion;
            SpaceName = spaceName;
            PackName = packName;
            LastTokenIssueTime = lastTokenIssueTime;
            LastActivity = lastActivity;
            Tags = tags;
        }

        /// <summary>
        /// Required by CLIMutable-style mapping. Strings and options start as null (None for
        /// options) and LastUpdated starts as DateTime.MinValue until a setter runs.
        /// </summary>
        public AdvancedSpaceLicenseAssignmentRow() { }

        /// <summary>
        /// "%+A" is F# structured formatting, so the text lists each field with its name, including
        /// option values shown as Some or None.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AdvancedSpaceLicenseAssignmentRow, string>>(new PrintfFormat<FSharpFunc<AdvancedSpaceLicenseAssignmentRow, string>, Unit, string, string, AdvancedSpaceLicenseAssignmentRow>("%+A")).Invoke(this);

        /// <summary>
        /// Anything that is not this row type, including null, gives false before any field is
        /// read.
        /// </summary>
        public override bool Equals(object obj)
        {
            AdvancedSpaceLicenseAssignmentRow row = obj as AdvancedSpaceLicenseAssignmentRow;
            if (row != null)
                return Equals(row);
            return false;
        }

        /// <summary>
        /// Same type test as the plain overload. A matching row goes on to the comparer-taking
        /// Equals, and any other object gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            AdvancedSpaceLicenseAssignmentRow row = obj as AdvancedSpaceLicenseAssignmentRow;
            if (row != null)
                return Equals(row, comp);
            return false;
        }

        /// <summary>
        /// Field comparison for this overload is done by RowOperations with the given comparer.
        /// Keep it in step with the typed Equals below so both overloads agree on which rows are
        /// equal.
        /// </summary>
        public bool Equals(AdvancedSpaceLicenseAssignmentRow obj, IEqualityComparer comp)
        {
            if (this != null)
                return RowOperations.EqualsLicenseAssignment(this, obj, comp, null);
            return obj == null;
        }

        /// <summary>
        /// Checks fields in declaration order and stops at the first difference, so a row with a
        /// different Id returns false without looking at the timestamps or options.
        /// </summary>
        public bool Equals(AdvancedSpaceLicenseAssignmentRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // string.Equals is ordinal and case-sensitive, and two null strings count as
                    // equal, so "A" and "a" are different Ids.
                    if (string.Equals(Id, obj.Id))
                    {
                        // DateTime equality compares ticks only and ignores Kind, so a UTC value
                        // and a local value with the same ticks count as equal.
                        if (DateTime.Equals(LastUpdated, obj.LastUpdated))
                        {
                            if (string.Equals(RowVersion, obj.RowVersion))
                            {
                                if (string.Equals(SpaceName, obj.SpaceName))
                                {
                                    if (string.Equals(PackName, obj.PackName))
                                    {
                                        // F# generic equality on options treats None and None as
                                        // equal and compares Some values by content. A plain
                                        // reference check would fail for two separately built Some
                                        // values.
                                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(LastTokenIssueTime, obj.LastTokenIssueTime))
                                        {
                                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(LastActivity, obj.LastActivity))
                                            {
                                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Tags, obj.Tags);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// Routed through the comparer-taking overload so both hash paths give the same value.
        /// Equal rows must hash equally, so any field added to Equals must also be hashed in
        /// RowOperations.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
                return RowOperations.HashLicenseAssignment(comp, this, null);
            return 0;
        }

        /// <summary>
        /// Orders by Id, then LastUpdated, then RowVersion, returning at the first nonzero result.
        /// Only after those three tie does RowOperations decide the rest.
        /// </summary>
        public int CompareTo(AdvancedSpaceLicenseAssignmentRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    // An ordinal comparison puts null before any string. Only the sign of the
                    // result matters, and it is returned unchanged, so callers must test for less
                    // than or greater than zero, not for -1 or 1.
                    int num = string.CompareOrdinal(Id, obj.Id);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    comparer = LanguagePrimitives.GenericComparer;
                    // Compared by ticks, so for two rows with the same Id the one updated earlier
                    // sorts first.
                    int num2 = DateTime.Compare(LastUpdated, obj.LastUpdated);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    comparer = LanguagePrimitives.GenericComparer;
                    int num3 = string.CompareOrdinal(RowVersion, obj.RowVersion);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    return RowOperations.CompareLicenseAssignmentTail(this, obj, null);
                }
                // A non-null row against a null argument returns 1, so null sorts before every
                // row.
                return 1;
            }
            return (obj == null) ? 0 : (-1);
        }

        /// <summary>
        /// A direct cast, so an argument of another type throws InvalidCastException instead of
        /// returning a value. A null argument passes the cast and sorts first.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((AdvancedSpaceLicenseAssignmentRow)obj);

        /// <summary>
        /// Uses the same first three keys as the typed CompareTo. The supplied comparer is used
        /// only when RowOperations handles the remaining fields.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            // Like the single-argument overload, the cast throws InvalidCastException for a
            // foreign type and lets null through.
            AdvancedSpaceLicenseAssignmentRow item = (AdvancedSpaceLicenseAssignmentRow)obj;
            if (this != null)
            {
                if ((AdvancedSpaceLicenseAssignmentRow)obj != null)
                {
                    int num = string.CompareOrdinal(Id, item.Id);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    int num2 = DateTime.Compare(LastUpdated, item.LastUpdated);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    int num3 = string.CompareOrdinal(RowVersion, item.RowVersion);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    return RowOperations.CompareLicenseAssignmentTailWith(comp, this, item, null);
                }
                return 1;
            }
            return ((AdvancedSpaceLicenseAssignmentRow)obj == null) ? 0 : (-1);
        }
    }

    /// <summary>
    /// Links an endpoint of a tenant to a task in a space, with the action to run when a push
    /// arrives and the time of the last update. All its fields are required.
    /// </summary>
    [Serializable]
    [CLIMutable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class WebHookEndpointBindingRow : IEquatable<WebHookEndpointBindingRow>, IComparable<WebHookEndpointBindingRow>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string idValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string tenantIdValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string endpointIdValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string onPushReceivedActionValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string spaceNameValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string taskIdValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string taskNameValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DateTime lastUpdatedValue;

        /// <summary>
        /// The property is named id in lower case and keeps that name. Field index 0 is the first
        /// constructor argument.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string id { get => idValue; set => idValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string TenantId { get => tenantIdValue; set => tenantIdValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string EndpointId { get => endpointIdValue; set => endpointIdValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string OnPushReceivedAction { get => onPushReceivedActionValue; set => onPushReceivedActionValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string SpaceName { get => spaceNameValue; set => spaceNameValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string TaskId { get => taskIdValue; set => taskIdValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public string TaskName { get => taskNameValue; set => taskNameValue = value; }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public DateTime LastUpdated { get => lastUpdatedValue; set => lastUpdatedValue = value; }

        /// <summary>
        /// Keeps every field and property of this type in trimmed builds for reflection-based
        /// mapping, as on the license row.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(WebHookEndpointBindingRow))]
        public WebHookEndpointBindingRow(string id, string tenantId, string endpointId, string onPushReceivedAction, string spaceName, string taskId, string taskName, DateTime lastUpdated)
        {
            // The parameter has the same name as the property, so without this. the line would
            // assign the parameter to itself and leave the property null.
            this.id = id;
            TenantId = tenantId;
            EndpointId = endpointId;
            OnPushReceivedAction = onPushReceivedAction;
            SpaceName = spaceName;
            TaskId = taskId;
            TaskName = taskName;
            LastUpdated = lastUpdated;
        }

        /// <summary>
        /// Parameterless constructor for property-by-property mapping. Every string starts null and
        /// LastUpdated starts as DateTime.MinValue.
        /// </summary>
        public WebHookEndpointBindingRow() { }

        /// <summary>
        /// Prints the record with named fields using F# "%+A" formatting.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WebHookEndpointBindingRow, string>>(new PrintfFormat<FSharpFunc<WebHookEndpointBindingRow, string>, Unit, string, string, WebHookEndpointBindingRow>("%+A")).Invoke(this);

        /// <summary>
        /// Rows of any other type, or null, give false. A matching row goes on to the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            WebHookEndpointBindingRow row = obj as WebHookEndpointBindingRow;
            if (row != null)
                return Equals(row);
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            WebHookEndpointBindingRow row = obj as WebHookEndpointBindingRow;
            if (row != null)
                return Equals(row, comp);
            return false;
        }

        /// <summary>
        /// Checks the same eight fields in the same order as the typed overload without using comp,
        /// so both overloads give the same answer for any pair of rows.
        /// </summary>
        public bool Equals(WebHookEndpointBindingRow obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(id, obj.id))
                    {
                        if (string.Equals(TenantId, obj.TenantId))
                        {
                            if (string.Equals(EndpointId, obj.EndpointId))
                            {
                                if (string.Equals(OnPushReceivedAction, obj.OnPushReceivedAction))
                                {
                                    if (string.Equals(SpaceName, obj.SpaceName))
                                    {
                                        if (string.Equals(TaskId, obj.TaskId))
                                        {
                                            if (string.Equals(TaskName, obj.TaskName))
                                            {
                                                return DateTime.Equals(LastUpdated, obj.LastUpdated);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// Ordinal, case-sensitive string checks in declaration order, then a tick comparison of
        /// LastUpdated. The first difference ends the check with false.
        /// </summary>
        public bool Equals(WebHookEndpointBindingRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(id, obj.id))
                    {
                        if (string.Equals(TenantId, obj.TenantId))
                        {
                            if (string.Equals(EndpointId, obj.EndpointId))
                            {
                                if (string.Equals(OnPushReceivedAction, obj.OnPushReceivedAction))
                                {
                                    if (string.Equals(SpaceName, obj.SpaceName))
                                    {
                                        if (string.Equals(TaskId, obj.TaskId))
                                        {
                                            if (string.Equals(TaskName, obj.TaskName))
                                            {
                                                return DateTime.Equals(LastUpdated, obj.LastUpdated);
                                            }
                                            return false;
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        /// <summary>
        /// Uses the generic equality comparer so that this hash and the comparer-taking one agree
        /// for the same row.
        /// </summary>
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Hashing is done by RowOperations. Any field added to Equals needs a matching change
        /// there, or equal bindings could fall into different hash buckets.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
                return RowOperations.HashEndpointBinding(comp, this, null);
            return 0;
        }

        /// <summary>
        /// Orders by id, then TenantId, then EndpointId, all ordinal. Only when all three tie does
        /// RowOperations order the remaining fields.
        /// </summary>
        public int CompareTo(WebHookEndpointBindingRow obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    // Ordinal order is by UTF-16 code unit, so an uppercase id such as "B" sorts
                    // before a lowercase one such as "a".
                    int num = string.CompareOrdinal(id, obj.id);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    comparer = LanguagePrimitives.GenericComparer;
                    int num2 = string.CompareOrdinal(TenantId, obj.TenantId);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    comparer = LanguagePrimitives.GenericComparer;
                    int num3 = string.CompareOrdinal(EndpointId, obj.EndpointId);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    return RowOperations.CompareEndpointBindingTail(this, obj, null);
                }
                return 1;
            }
            // Reached only when this is null. Two nulls tie, and a null sorts before a row.
            return (obj == null) ? 0 : (-1);
        }

        /// <summary>
        /// The cast throws for an object of another type, while null passes through and is placed
        /// first.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((WebHookEndpointBindingRow)obj);

        /// <summary>
        /// Uses the same three leading keys as the typed CompareTo, so the overloads put rows in
        /// the same order.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            WebHookEndpointBindingRow item = (WebHookEndpointBindingRow)obj;
            if (this != null)
            {
                if ((WebHookEndpointBindingRow)obj != null)
                {
                    int num = string.CompareOrdinal(id, item.id);
                    if (num < 0)
                        return num;
                    if (num > 0)
                        return num;
                    int num2 = string.CompareOrdinal(TenantId, item.TenantId);
                    if (num2 < 0)
                        return num2;
                    if (num2 > 0)
                        return num2;
                    int num3 = string.CompareOrdinal(EndpointId, item.EndpointId);
                    if (num3 < 0)
                        return num3;
                    if (num3 > 0)
                        return num3;
                    // Unlike the license row, no comparer is passed on, so ties on the first three
                    // keys are broken the same way whatever comparer the caller supplies.
                    return RowOperations.CompareEndpointBindingTailWith(this, item, null);
                }
                return 1;
            }
            return ((WebHookEndpointBindingRow)obj == null) ? 0 : (-1);
        }
    }
}
