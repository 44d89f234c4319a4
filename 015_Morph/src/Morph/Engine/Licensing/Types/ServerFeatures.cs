/*
 * Holds eleven on/off server feature flags as an immutable value, along with three ready-made
 * presets. The constructor takes the flags in a fixed positional order, and the read-only
 * properties return them. Nothing in the class changes the flags afterwards. Ordering and equality
 * test the first one or two flags inline and pass the rest of the work to LicenseFeatureComparer,
 * which also computes the hash, so the inline checks and that comparer must stay in step. Null
 * sorts before any instance, and a false flag sorts before a true one.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Morph.Engine.Licensing.Types;

[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class ServerFeatures :
  IEquatable<ServerFeatures>,
  System.Collections.IStructuralEquatable,
  IComparable<ServerFeatures>,
  IComparable,
  IStructuralComparable
{
    /// <summary>
    /// These backing fields are assigned only in the constructor here and are exposed read-only
    /// through the properties below. The debugger hides them so that only the properties show.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool externalIdentityProvidersAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool multiSpacesAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool multiAccountsAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool externalServerJournal;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool dataCatalogAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool serverApiAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool unrestrictServerApiSpaces;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool unrestrictServerApiMethods;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool sftpServerAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool advancedTriggersAllowed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool pipelinesAllowed;

    /// <summary>
    /// The index in each CompilationMapping attribute gives the flag's position, which matches the
    /// constructor's parameter order that the presets rely on.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public bool ExternalIdentityProvidersAllowed
    {
        [DebuggerNonUserCode]
        get => externalIdentityProvidersAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public bool MultiSpacesAllowed
    {
        [DebuggerNonUserCode]
        get => multiSpacesAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public bool MultiAccountsAllowed
    {
        [DebuggerNonUserCode]
        get => multiAccountsAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public bool ExternalServerJournal
    {
        [DebuggerNonUserCode]
        get => externalServerJournal;
    }

    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public bool DataCatalogAllowed
    {
        [DebuggerNonUserCode]
        get => dataCatalogAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 5)]
    public bool ServerApiAllowed
    {
        [DebuggerNonUserCode]
        get => serverApiAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 6)]
    public bool UnrestrictServerApiSpaces
    {
        [DebuggerNonUserCode]
        get => unrestrictServerApiSpaces;
    }

    [CompilationMapping(SourceConstructFlags.Field, 7)]
    public bool UnrestrictServerApiMethods
    {
        [DebuggerNonUserCode]
        get => unrestrictServerApiMethods;
    }

    [CompilationMapping(SourceConstructFlags.Field, 8)]
    public bool SftpServerAllowed
    {
        [DebuggerNonUserCode]
        get => sftpServerAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 9)]
    public bool AdvancedTriggersAllowed
    {
        [DebuggerNonUserCode]
        get => advancedTriggersAllowed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 10)]
    public bool PipelinesAllowed
    {
        [DebuggerNonUserCode]
        get => pipelinesAllowed;
    }

    /// <summary>
    /// Each access builds a new instance, so compare presets with Equals rather than by reference.
    /// This preset turns all eleven flags on.
    /// </summary>
    public static ServerFeatures ServerEnterprise => new(true, true, true, true, true, true, true, true, true, true, true);

    /// <summary>
    /// By position, this enables multi-spaces, data catalog, server API, SFTP server and advanced
    /// triggers. It leaves the other six off, including both server API unrestriction flags and
    /// pipelines.
    /// </summary>
    public static ServerFeatures ServerForTeams => new(false, true, false, false, true, true, false, false, true, true, false);

    /// <summary>
    /// All eleven flags are off.
    /// </summary>
    public static ServerFeatures ServerBasic => new(false, false, false, false, false, false, false, false, false, false, false);

    /// <summary>
    /// All parameters share one type, so swapping two arguments still compiles. Callers must follow
    /// the index order shown in the CompilationMapping attributes.
    /// </summary>
    public ServerFeatures(
        bool externalIdentityProvidersAllowed,
        bool multiSpacesAllowed,
        bool multiAccountsAllowed,
        bool externalServerJournal,
        bool dataCatalogAllowed,
        bool serverApiAllowed,
        bool unrestrictServerApiSpaces,
        bool unrestrictServerApiMethods,
        bool sftpServerAllowed,
        bool advancedTriggersAllowed,
        bool pipelinesAllowed)
    {
        this.externalIdentityProvidersAllowed = externalIdentityProvidersAllowed;
        this.multiSpacesAllowed = multiSpacesAllowed;
        this.multiAccountsAllowed = multiAccountsAllowed;
        this.externalServerJournal = externalServerJournal;
        this.dataCatalogAllowed = dataCatalogAllowed;
        this.serverApiAllowed = serverApiAllowed;
        this.unrestrictServerApiSpaces = unrestrictServerApiSpaces;
        this.unrestrictServerApiMethods = unrestrictServerApiMethods;
        this.sftpServerAllowed = sftpServerAllowed;
        this.advancedTriggersAllowed = advancedTriggersAllowed;
        this.pipelinesAllowed = pipelinesAllowed;
    }

    /// <summary>
    /// Formats the record with F# structured "%+A" printing rather than a hand-written layout.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ServerFeatures, string>, Unit, string, string, ServerFeatures>("%+A")).Invoke(this);

    /// <summary>
    /// Each bool becomes 1 or 0, and the difference is returned at the first mismatch. For example,
    /// true against false gives 1 - 0 = 1, so false sorts first. If the first two flags tie,
    /// LicenseFeatureComparer decides using the tail.
    /// </summary>
    public int CompareTo(ServerFeatures obj)
    {
        if (this == null)
            return obj != null ? -1 : 0;
        if (obj == null)
            return 1;
        int result = (externalIdentityProvidersAllowed ? 1 : 0) - (obj.externalIdentityProvidersAllowed ? 1 : 0);
        if (result != 0)
            return result;
        result = (multiSpacesAllowed ? 1 : 0) - (obj.multiSpacesAllowed ? 1 : 0);
        if (result != 0)
            return result;
        return LicenseFeatureComparer.CompareServerFeaturesWithTail(this, obj, null);
    }

    /// <summary>
    /// The cast throws InvalidCastException for a non-ServerFeatures argument. A null argument
    /// casts to null and returns 1.
    /// </summary>
    public int CompareTo(object obj) => CompareTo((ServerFeatures)obj);

    /// <summary>
    /// This repeats the typed overload's two-flag check, but its tail goes to
    /// CompareServerFeaturesFromTail rather than CompareServerFeaturesWithTail. The comp argument
    /// is not passed on; null is passed instead.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        ServerFeatures obj1 = (ServerFeatures)obj;
        if (this == null)
            return obj1 != null ? -1 : 0;
        if (obj1 == null)
            return 1;
        int result = (externalIdentityProvidersAllowed ? 1 : 0) - (obj1.externalIdentityProvidersAllowed ? 1 : 0);
        if (result != 0)
            return result;
        result = (multiSpacesAllowed ? 1 : 0) - (obj1.multiSpacesAllowed ? 1 : 0);
        if (result != 0)
            return result;
        return LicenseFeatureComparer.CompareServerFeaturesFromTail(this, obj1, null);
    }

    /// <summary>
    /// Hashing is entirely delegated, and comp is not forwarded.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) => this != null ? LicenseFeatureComparer.HashServerFeatures(this, null) : 0;

    /// <summary>
    /// Supplies F#'s generic equality comparer to the overload above.
    /// </summary>
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Short-circuits on the first two flags before asking
    /// LicenseFeatureComparer.EqualServerFeatures about the rest.
    /// </summary>
    public bool Equals(ServerFeatures obj, IEqualityComparer comp)
    {
        return this != null
            ? obj != null && externalIdentityProvidersAllowed == obj.externalIdentityProvidersAllowed && multiSpacesAllowed == obj.multiSpacesAllowed && LicenseFeatureComparer.EqualServerFeatures(this, obj, null)
            : obj == null;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        return obj is ServerFeatures obj1 && Equals(obj1, comp);
    }

    /// <summary>
    /// Unlike the comparer overload, this one checks only the first flag inline before calling
    /// EqualServerFeaturesExtended.
    /// </summary>
    public bool Equals(ServerFeatures obj)
    {
        return this != null
            ? obj != null && externalIdentityProvidersAllowed == obj.externalIdentityProvidersAllowed && LicenseFeatureComparer.EqualServerFeaturesExtended(this, obj, null)
            : obj == null;
    }

    /// <summary>
    /// A null or non-ServerFeatures argument gives false without reaching the typed overload.
    /// </summary>
    public sealed override bool Equals(object obj) => obj is ServerFeatures obj1 && Equals(obj1);
}
