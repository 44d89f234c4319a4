using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Identifies a cached copy of a space's repository (connectors, shared memory): which space and
    /// repository, when it was last updated, and for whom it was resolved. F# record shape: constructor
    /// in field order, structural equality.
    /// </summary>
    [Serializable]
    public sealed class RepositoryCachingDetails : IEquatable<RepositoryCachingDetails>, IStructuralEquatable
    {
        internal readonly DateTime _lastUpdated;
        internal readonly string _repositoryPath;
        internal readonly string _spaceName;
        internal readonly RepositoryCachingScopeKind _scopeKind;
        internal readonly FSharpOption<string> _userAccountId;

        public RepositoryCachingDetails(DateTime lastUpdated, string repositoryPath, string spaceName,
            RepositoryCachingScopeKind scopeKind, FSharpOption<string> userAccountId)
        {
            _lastUpdated = lastUpdated;
            _repositoryPath = repositoryPath;
            _spaceName = spaceName;
            _scopeKind = scopeKind;
            _userAccountId = userAccountId;
        }

        public DateTime LastUpdated => _lastUpdated;
        public string RepositoryPath => _repositoryPath;
        public string SpaceName => _spaceName;
        public RepositoryCachingScopeKind ScopeKind => _scopeKind;

        /// <summary>
        /// The account the repository was resolved for; None for a shared resolution.
        /// </summary>
        public FSharpOption<string> UserAccountId => _userAccountId;

        public bool Equals(RepositoryCachingDetails obj) =>
            obj is not null
            && _lastUpdated.Equals(obj._lastUpdated)
            && string.Equals(_repositoryPath, obj._repositoryPath)
            && string.Equals(_spaceName, obj._spaceName)
            && _scopeKind == obj._scopeKind
            && Equals(_userAccountId, obj._userAccountId);

        public override bool Equals(object obj) => obj is RepositoryCachingDetails other && Equals(other);

        public bool Equals(object other, IEqualityComparer comparer) => Equals(other);

        public override int GetHashCode() => HashCode.Combine(_lastUpdated, _repositoryPath, _spaceName, _scopeKind, _userAccountId);

        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();
    }
}
