// DecimalSeparator as TordaNixEnums.cs of the first commit declares it, moved here unchanged: a second copy of the
// enum, built from DecimalSeparator.cs (Dot, with Point as its other name, Comma, AdhereTo_AUX_StandardSetting).
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum DecimalSeparator
    {
        [Description("Point")] Point,
        [Description("Comma")] Comma
    }
}
