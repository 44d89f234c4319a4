/*
 * Lists the kinds of field-level validation error as a serializable enum, numbered from zero in
 * declaration order.
 */
using System;
using System.Runtime.CompilerServices;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    [Serializable]
    public enum FieldErrorType
    {
        /// <summary>
        /// Required is the zero value, so an unset field of this type reads as Required.
        /// </summary>
        Required,
        MalformedValue,

        /// <summary>
        /// The kinds the web console's validators and controllers name.
        /// </summary>
        BadValue,
        ConflictWithExistingResource,
        Editing,
        Generic,
        Invalid,
        InvalidValue,
        Malformed,
        NotFound,
        Persistent,
        Restricted,
        Validation,
        ValidationError,
        ValueIsIncorrect,
        WrongValue
    }
}
