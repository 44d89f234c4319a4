/*
 * Identifies a projected collection by space name, repository path, caching scope and user account
 * id, with null strings stored as empty. Equality ignores case for space and path but compares the
 * user id exactly, and the hash lowercases the first two so that equal keys hash alike.
 * FromCachingDetails builds a key from caching details and maps an absent user id to empty.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// Represents the identifying portion of the <see cref="RepositoryCachingDetails"/> that makes up the Projected Collection.
    /// SpaceName + RepositoryPath + [UserId].
    /// </summary>
    public readonly struct ProjectedCollectionKey : IEquatable<ProjectedCollectionKey>
    {
        public ProjectedCollectionKey(string spaceName, string repositoryPath, RepositoryCachingScopeKind scopeKind, string userAccountId)
        {
            // Null becomes empty, so a null name and an empty name give equal keys with equal
            // hashes.
            SpaceName = spaceName ?? string.Empty;
            RepositoryPath = repositoryPath ?? string.Empty;
            ScopeKind = scopeKind;
            UserAccountId = userAccountId ?? string.Empty;
        }

        public string SpaceName { get; }

        public string RepositoryPath { get; }

        public RepositoryCachingScopeKind ScopeKind { get; }

        public string UserAccountId { get; }

        public static ProjectedCollectionKey FromCachingDetails(RepositoryCachingDetails details)
        {
            ArgumentNullException.ThrowIfNull(details);
            // An F# None user id becomes an empty string, the same value a null id gets in the
            // constructor.
            return new ProjectedCollectionKey(
                details.SpaceName,
                details.RepositoryPath,
                details.ScopeKind,
                FSharpOption<string>.get_IsSome(details.UserAccountId) ? details.UserAccountId.Value : string.Empty);
        }

        public bool Equals(ProjectedCollectionKey other)
        {
            // "Main"/"repo" equals "main"/"REPO" here, but user ids "Abc" and "abc" differ.
            return string.Equals(this.SpaceName, other.SpaceName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(this.RepositoryPath, other.RepositoryPath, StringComparison.OrdinalIgnoreCase)
                   && this.ScopeKind == other.ScopeKind
                   && string.Equals(this.UserAccountId, other.UserAccountId, StringComparison.Ordinal);
        }

        public override bool Equals(object? obj) => obj is ProjectedCollectionKey other && this.Equals(other);

        /// <summary>
        /// Lowercasing lines the hash up with the case-insensitive Equals, and ?. covers
        /// default(ProjectedCollectionKey), whose strings are null.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(
                this.SpaceName?.ToLowerInvariant(),
                this.RepositoryPath?.ToLowerInvariant(),
                (int)this.ScopeKind,
                this.UserAccountId);

        public override string ToString()
        {
            // Only ForUser shows the user id; every other scope prints as SharedOnly.
            if (this.ScopeKind == RepositoryCachingScopeKind.ForUser)
                return $"{this.SpaceName}@{this.RepositoryPath}#ForUser({this.UserAccountId})";

            return $"{this.SpaceName}@{this.RepositoryPath}#SharedOnly";
        }
    }
}
