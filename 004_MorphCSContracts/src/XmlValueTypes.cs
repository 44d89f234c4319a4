/*
 * How XML values are typed: detected automatically, or all read as text, in the same way as
 * JsonValueTypes.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum XmlValueTypes
    {
        [Description("Auto")]
        Auto = 0,
        [Description("All text")]
        AllText = 1
    }
}
