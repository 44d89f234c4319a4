using System;
using System.Runtime.CompilerServices;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>
    /// This is the kind of problem with a request field.
    /// </summary>
    [Serializable]
    public enum FieldErrorType
    {
        /// <summary>
        /// Required means the field was absent, and MalformedValue means it was present but
        /// unusable.
        /// </summary>
        Required,
        MalformedValue
    }
}
