/*
 * Unit for a text section's height; Lines, with value 0, is the only member.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards
{
    public enum TextSectionHeightUnit
    {
        [Description("Lines")]
        Lines = 0
    }
}
