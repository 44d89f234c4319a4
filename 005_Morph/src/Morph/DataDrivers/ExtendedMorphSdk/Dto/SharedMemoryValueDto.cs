/*
 * Typed value whose contents always travel as a string, with typeCode saying how to read them.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SharedMemoryValueDto
{
    public SharedMemoryValueDto()
    {
    }

    [DataMember(Name = "contents")]
    public string Contents { get; set; }

    [DataMember(Name = "typeCode")]
    public string TypeCode { get; set; }

    /// <summary>
    /// Spellings for TypeCode that match the member names exactly; for example, TypeCodes.Number is
    /// "Number".
    /// </summary>
    public static class TypeCodes
    {
        public const string Error = "Error";

        public const string Nothing = "Nothing";

        public const string Boolean = "Boolean";

        public const string Text = "Text";

        public const string Number = "Number";
    }
}
