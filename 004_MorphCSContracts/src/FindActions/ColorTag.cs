/*
 * Names three colour tags by number; their display labels give yellow, pink and violet.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum ColorTag
    {
        [Description("Yellow")]
        Tag1 = 0,
        
        [Description("Pink")]
        Tag2,

        [Description("Violet")]
        Tag3,
    }
}
