/*
 * Pairs an immutable four-value tuple with a wrapper around a server API client and its session.
 * Quadruple fixes four components at construction and compares, hashes and prints them by value.
 * ServerConnection holds the client, session, permissions and accessible spaces, answers access
 * and permission queries from hashed copies, tracks last activity through Touch, and releases
 * client and session on Dispose unless built as persistent. Each instance takes a process-wide
 * sequence number shown in its ToString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

/// <summary>
/// Tuple class with four generic type components
/// </summary>
/// <typeparam name="T0">Item1 type</typeparam>
/// <typeparam name="T1">Item2 type</typeparam>
/// <typeparam name="T2">Item3 type</typeparam>
/// <typeparam name="T3">Item4 type</typeparam>
internal sealed class Quadruple<T0, T1, T2, T3>
{

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
    private readonly T0 m_Item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
    private readonly T1 m_Item2;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
    private readonly T2 m_Item3;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
    private readonly T3 m_Item4;

    /// <summary>
    /// Constructor with components initialization
    /// </summary>
    [DebuggerHidden]
    public Quadruple(T0 item1, T1 item2, T2 item3, T3 item4)
    {
        this.m_Item1 = item1;
        this.m_Item2 = item2;
        this.m_Item3 = item3;
        this.m_Item4 = item4;
    }
    /// <summary>
    /// First component of the tuple
    /// </summary>
    public T0 Item1()
    {
        return this.m_Item1;
    }
    /// <summary>
    /// Second component of the tuple
    /// </summary>
    public T1 Item2()
    {
        return this.m_Item2;
    }
    /// <summary>
    /// Third component
    /// </summary>
    public T2 Item3()
    {
        return this.m_Item3;
    }
    /// <summary>
    /// Fourth component
    /// </summary>
    public T3 Item4()
    {
        return this.m_Item4;
    }

    /// <summary>
    /// Override 
    /// </summary>
    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        var tuple = obj as Quadruple<T0, T1, T2, T3>;
        // Equal when it is the same reference, or when obj is a Quadruple with the same type
        // arguments whose four components each match under the default comparer; null or another
        // type gives false.
        return this == tuple || tuple != null && EqualityComparer<T0>.Default.Equals(this.m_Item1, tuple.m_Item1) && EqualityComparer<T1>.Default.Equals(this.m_Item2, tuple.m_Item2) && EqualityComparer<T2>.Default.Equals(this.m_Item3, tuple.m_Item3) && EqualityComparer<T3>.Default.Equals(this.m_Item4, tuple.m_Item4);
    }

    /// <summary>
    /// Get hash codes
    /// </summary>
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Folds the four component hashes with a fixed seed and multiply-add steps, so equal
        // tuples hash alike and swapping components usually changes the result.
        return (((-2085322999 + EqualityComparer<T0>.Default.GetHashCode(this.m_Item1)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.m_Item2)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.m_Item3)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.m_Item4);
    }

    /// <summary>
    /// To String 
    /// </summary>
    [DebuggerHidden]
    public override string ToString()
    {
        // The format has four placeholders, one for each component.
        string format = "({0},\n{1},\n{2},\n{3})";
        object[] objArray = new object[4];
        // Null components stay null here and string.Format prints them as empty text.
        objArray[0] = this.m_Item1?.ToString();
        objArray[1] = this.m_Item2?.ToString();
        objArray[2] = this.m_Item3?.ToString();
        objArray[3] = this.m_Item4?.ToString();
        return string.Format(null, format, objArray);
    }
}

/// <summary>
/// IServerConnection implementation
/// </summary>
internal sealed class ServerConnection : IServerConnection, IDisposable
{
    /// <summary>
    /// Shared by all instances; Interlocked.Increment in the constructor gives each connection a
    /// distinct id even when several are built on different threads.
    /// </summary>
    private static int serverConnectionId;
    private readonly IExtendedMorphServerApiClient apiClient;
    private readonly ApiSession apiSession;
    private readonly HashSet<UserSpacePermission> userPermissions;
    private readonly List<string> accessibleSpaces;
    /// <summary>
    /// Case-insensitive snapshot of accessibleSpaces taken at construction; later edits to the list
    /// returned by AccessibleSpaces do not change HasAccessToSpace.
    /// </summary>
    private readonly HashSet<string> accessibleSpacesHashed;
    private readonly bool isAuto;
    private readonly string spaceName;
    private DateTime lastUsed;
    private readonly int uniqueConnectionId;
    private bool isDisposed;

    /// <summary>
    /// Constructor
    /// </summary>
    public ServerConnection(IExtendedMorphServerApiClient apiClient, ApiSession apiSession, List<string> accessibleSpaces, IReadOnlyList<UserSpacePermission> userPermissions, string spaceName, bool isAuto)
    {
        this.apiClient = apiClient;
        this.apiSession = apiSession;
        this.spaceName = spaceName;

        // A null space list throws, while a null permission list below just yields an empty set.
        this.accessibleSpaces = accessibleSpaces ?? throw new ArgumentNullException(nameof(accessibleSpaces));
        
        var permissions = userPermissions;
        this.userPermissions = new HashSet<UserSpacePermission>(permissions ?? Enumerable.Empty<UserSpacePermission>());
        this.accessibleSpacesHashed = new HashSet<string>(accessibleSpaces, StringComparer.OrdinalIgnoreCase);
        this.isAuto = isAuto;
        // Starts the activity clock at creation so a new connection reads as just used.
        this.MakeStale(DateTime.UtcNow);
        this.uniqueConnectionId = Interlocked.Increment(ref serverConnectionId);
    }

    public bool UsesHttps
    {
        get
        {
            // ForceHttps settles it; otherwise the API URI scheme decides, compared
            // case-insensitively, and a null anywhere in that chain gives false.
            if (((IMorphServerApiClient) this.ApiClient)?.HttpSecurityState == HttpSecurityState.ForceHttps)
                return true;

            return string.Equals(((IHasConfig) this.ApiClient)?.Config?.ApiUri?.Scheme, "https", StringComparison.OrdinalIgnoreCase);
        }
    }

    public IExtendedMorphServerApiClient ApiClient => this.apiClient;

    /// <summary>
    /// Guid.Empty when there is no session.
    /// </summary>
    public Guid LocalIdentifier => this.ApiSession?.LocalIdentifier ?? Guid.Empty;

    public ApiSession ApiSession => this.apiSession;

    public HashSet<UserSpacePermission> UserPermissions => this.userPermissions;

    public List<string> AccessibleSpaces => this.accessibleSpaces;

    public bool IsPersistent()
    {
        return this.isAuto;
    }

    public string SpaceName => this.spaceName;

    public DateTime GetLastActivity()
    {
        return this.lastUsed;
    }

    private void MakeStale(DateTime dateTime)
    {
        this.lastUsed = dateTime;
    }

    public bool HasAccessToSpace(string spaceName)
    {
        if (spaceName == null)
            throw new ArgumentNullException(nameof(spaceName));
        // Matching ignores case: with "Sales" accessible, "SALES" returns true.
        return this.accessibleSpacesHashed.Contains(spaceName);
    }

    public bool HasPermission(UserSpacePermission userPermission)
    {
        return this.UserPermissions.Contains(userPermission);
    }

    public bool IsAlive
    {
        get
        {
            switch (this.ApiSession)
            {
                // A closed legacy session is dead even with client and session present; other
                // session types only need both to be non-null.
                case LegacyApiSession _ when ((LegacyApiSession) this.ApiSession).IsClosed:
                    return false;
                default:
                    return this.ApiClient != null && this.ApiSession != null;
            }
        }
    }

    public override string ToString()
    {
        // Uses the session's runtime type name and the sequence id, e.g. "CONN
        // (LegacyApiSession-3)" followed by the local identifier.
        return $"CONN ({this.ApiSession?.GetType().Name}-{this.uniqueConnectionId}) {this.LocalIdentifier}";
    }

    public void Dispose()
    {
        // Persistent connections return without disposing anything, and the flag stops a second
        // call from disposing client and session again.
        if (this.isDisposed || this.IsPersistent())
            return;
        this.isDisposed = true;
        this.ApiClient?.Dispose();
        this.ApiSession?.Dispose();
    }

    public void Touch()
    {
        // Refreshes, in UTC, the timestamp GetLastActivity reports.
        this.MakeStale(DateTime.UtcNow);
    }
}
