/*
 * Declares the kinds of JSON path tokens and paths, and a pointer that walks a path one part at a
 * time through NextPartPointer until IsLastPart is reached.
 */
using System;

namespace Morph.DataDrivers.Json.JsonPath
{
    [Flags]
    public enum JsonPathTokensType
    {
        Root = 0,
        Object = 1,
        Value = 2,
        Array = 3,
        Mixed = 4 // object[i] or object.ArrayOfObject[i].innerData
    }

    public enum JsonPathType
    {
        Root,
        Array,
        Property
    }

    public interface ISimpleJsonPathPointer
    {
        bool IsLastPart { get; }
        ISimpleJsonPathPointer NextPartPointer { get; }
        bool IsPropertyPart { get; }
        bool IsArrayPart { get; }
        bool TryGetPropertyName(out string propName);
    }
}
