using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public sealed class IdPExtUser : IEquatable<IdPExtUser>
    {
        public IdPExtUser(IdPIdDefinition idPDefinition, StrictIdPObjectId userObjectId, string displayName, string fullyQualifiedName, FSharpOption<DeferredIdPObjectId> deferredUserObjectId)
        {
            IdPDefinition = idPDefinition;
            UserObjectId = userObjectId;
            DisplayName = displayName;
            FullyQualifiedName = fullyQualifiedName;
            DeferredUserObjectId = deferredUserObjectId;
        }

        public IdPIdDefinition IdPDefinition { get; }

        public StrictIdPObjectId UserObjectId { get; }

        public string DisplayName { get; }

        public string FullyQualifiedName { get; }

        public FSharpOption<DeferredIdPObjectId> DeferredUserObjectId { get; }

        public bool Equals(IdPExtUser other) =>
            other is not null && Equals(IdPDefinition, other.IdPDefinition) && Equals(UserObjectId, other.UserObjectId)
            && string.Equals(DisplayName, other.DisplayName) && string.Equals(FullyQualifiedName, other.FullyQualifiedName)
            && Equals(DeferredUserObjectId, other.DeferredUserObjectId);

        public override bool Equals(object obj) => Equals(obj as IdPExtUser);

        public override int GetHashCode() => HashCode.Combine(IdPDefinition, UserObjectId, DisplayName, FullyQualifiedName, DeferredUserObjectId);
    }
}
