/*
 * Holds one session row as a mutable record of thirteen fields, each exposed by a public property,
 * so it can be built either through the full constructor or through the parameterless constructor
 * and the setters. Optional columns use FSharpOption, where a null reference means None. Ordering
 * and hashing go straight to RowComparisonHelpers. Both typed Equals overloads compare a few
 * leading identifier fields inline and call a helper for the remaining fields only when those
 * already match. ToString prints the whole record in F# structured format.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Dapper;
using System;
using AuthorizationStateMachines;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb;

/// <summary>
/// CLIMutable goes with the parameterless constructor and public setters below, which let a row be
/// created empty and filled property by property.
/// </summary>
[Serializable]
[CLIMutable]
public sealed class SessionRow :
    IEquatable<SessionRow>,
    System.Collections.IStructuralEquatable,
    IComparable<SessionRow>,
    IComparable,
    System.Collections.IStructuralComparable
{
    internal string userSessionId;

    internal string userId;

    /// <summary>
    /// A null reference here is the None case of the option, so a missing value and an unset field
    /// look the same.
    /// </summary>
    internal FSharpOption<string> userLoginId;

    internal string idpId;

    internal long createdOn;

    internal FSharpOption<long> lastRenewal;

    internal long validTill;

    internal string sessionDataXml;

    internal long lastUpdated;

    internal string state;

    internal FSharpOption<string> closeReason;

    internal FSharpOption<string> lastRenewalIp;

    internal string signature;

    public string UserSessionId { get => userSessionId; set => userSessionId = value; }

    public string UserId { get => userId; set => userId = value; }

    public FSharpOption<string> UserLoginId { get => userLoginId; set => userLoginId = value; }

    public string IdpId { get => idpId; set => idpId = value; }

    public long CreatedOn { get => createdOn; set => createdOn = value; }

    public FSharpOption<long> LastRenewal { get => lastRenewal; set => lastRenewal = value; }

    public long ValidTill { get => validTill; set => validTill = value; }

    public string SessionDataXml { get => sessionDataXml; set => sessionDataXml = value; }

    public long LastUpdated { get => lastUpdated; set => lastUpdated = value; }

    public string State { get => state; set => state = value; }

    public FSharpOption<string> CloseReason { get => closeReason; set => closeReason = value; }

    public FSharpOption<string> LastRenewalIp { get => lastRenewalIp; set => lastRenewalIp = value; }

    public string Signature { get => signature; set => signature = value; }

    /// <summary>
    /// Tells the trimmer to keep every field and property of SessionRow, since they can be reached
    /// only by reflection when rows are filled by name.
    /// </summary>
    [DynamicDependency(
        DynamicallyAccessedMemberTypes.PublicFields
        | DynamicallyAccessedMemberTypes.NonPublicFields
        | DynamicallyAccessedMemberTypes.PublicProperties
        | DynamicallyAccessedMemberTypes.NonPublicProperties,
        typeof(SessionRow))]
    public SessionRow(
        string userSessionId,
        string userId,
        FSharpOption<string> userLoginId,
        string idpId,
        long createdOn,
        FSharpOption<long> lastRenewal,
        long validTill,
        string sessionDataXml,
        long lastUpdated,
        string state,
        FSharpOption<string> closeReason,
        FSharpOption<string> lastRenewalIp,
        string signature)
    {
        // Each assignment goes through the property setter, which writes the matching backing
        // field, so constructed rows and rows filled through setters end in the same state.
        UserSessionId = userSessionId;
        UserId = userId;
        UserLoginId = userLoginId;
        IdpId = idpId;
        CreatedOn = createdOn;
        LastRenewal = lastRenewal;
        ValidTill = validTill;
        SessionDataXml = sessionDataXml;
        LastUpdated = lastUpdated;
        State = state;
        CloseReason = closeReason;
        LastRenewalIp = lastRenewalIp;
        Signature = signature;
    }

    /// <summary>
    /// Leaves all string and option fields null and all long fields zero until the setters run.
    /// </summary>
    public SessionRow() { }

    /// <summary>
    /// The %+A format prints every field with its name, so ToString can expose SessionDataXml and
    /// Signature in full.
    /// </summary>
    public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SessionRow, string>>(
            new PrintfFormat<FSharpFunc<SessionRow, string>, Unit, string, string, SessionRow>("%+A"))
            .Invoke(this);

    /// <summary>
    /// Row ordering comes from CompareSessionRows, called with this row, the other row and a null
    /// third argument.
    /// </summary>
    public int CompareTo(SessionRow obj) => this switch
    {
        null when obj is null => 0,
        null => -1,
        _ => RowComparisonHelpers.CompareSessionRows(this, obj, null)
    };

    /// <summary>
    /// A non-null argument that is not a SessionRow makes the cast throw InvalidCastException,
    /// while a null argument casts to a null row and goes through the typed overload.
    /// </summary>
    public int CompareTo(object obj) =>
        CompareTo((SessionRow)obj);

    public int CompareTo(
        object obj,
        System.Collections.IComparer comp)
    {
        // The cast row is passed to the helper together with the raw object and the caller's
        // comparer.
        SessionRow obj2 = (SessionRow)obj;
        return this switch
        {
            null when (SessionRow)obj is null => 0,
            null => -1,
            _ => RowComparisonHelpers.CompareSessionRowsWithComparer(comp, this, obj, obj2, null)
        };
    }

    /// <summary>
    /// Each field's hash comes from HashSessionRow using the supplied comparer.
    /// </summary>
    public int GetHashCode(
        System.Collections.IEqualityComparer comp) =>
        this switch
        {
            null => 0,
            _ => RowComparisonHelpers.HashSessionRow(comp, this, null)
        };

    /// <summary>
    /// Plain hashing uses the F# generic equality comparer, so it follows the same rules as the
    /// comparer-based Equals.
    /// </summary>
    public sealed override int GetHashCode() =>
        GetHashCode(
            LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// UserSessionId, UserId and IdpId use ordinal String.Equals, and UserLoginId uses the supplied
    /// comparer. Example: two rows that differ only in UserId return false before
    /// SessionRowRemainingFieldsEqual runs.
    /// </summary>
    public bool Equals(
        SessionRow obj,
        System.Collections.IEqualityComparer comp) =>
        this switch
        {
            null when obj is null => true,
            null => false,
            _ when obj is not null
                 && String.Equals(
                         UserSessionId,
                         (
                             obj is null
                             ? null
                             : obj.UserSessionId))
                 && String.Equals(
                         UserId,
                         (
                             obj is null
                             ? null
                             : obj.UserId))
                 && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(
                         comp,
                         UserLoginId,
                         (
                             obj is null
                             ? null
                             : obj.UserLoginId))
                 && String.Equals(
                         IdpId,
                         (
                             obj is null
                             ? null
                             : obj.IdpId))
                 => RowComparisonHelpers.SessionRowRemainingFieldsEqual(this, obj, comp, null),
            _ => false
        };

    /// <summary>
    /// Any argument that is not a SessionRow, including null, returns false rather than throwing.
    /// </summary>
    public bool Equals(
        object obj,
        System.Collections.IEqualityComparer comp) =>
        obj is SessionRow obj2
        &&
        Equals(
            obj2,
            comp);

    /// <summary>
    /// Uses the equivalence-relation form of F# equality for UserLoginId, checks UserSessionId,
    /// UserId and UserLoginId inline, and passes the rest to SessionRowRemainingFieldsEquivalent.
    /// </summary>
    public bool Equals(SessionRow obj) =>
        this switch
        {
            null when obj is null => true,
            null => false,
            _ when obj is not null
                 && String.Equals(
                         UserSessionId,
                         (
                             obj is null
                             ? null
                             : obj.UserSessionId))
                 && String.Equals(
                         UserId,
                         (
                             obj is null
                             ? null
                             : obj.UserId))
                 && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(
                         UserLoginId,
                         (
                             obj is null
                             ? null
                             : obj.UserLoginId))
                 => RowComparisonHelpers.SessionRowRemainingFieldsEquivalent(this, obj, null),
            _ => false
        };

    /// <summary>
    /// Routes through the typed Equals, so this override and GetHashCode both rest on F# structural
    /// equality.
    /// </summary>
    public sealed override bool Equals(
        object obj) =>
        obj is SessionRow obj2
        &&
        Equals(
            obj2);
}
