using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A background colour scale over numbers: the colours at the low and high end, an optional
    /// centre value, and bounds that replace the ones found in the data. Each part may be unset (None),
    /// which a new gradient is throughout.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ColorGradient
    {
        public ColorGradient()
        {
        }

        public FSharpOption<ColorStruct> StartColor { get; set; }

        public FSharpOption<ColorStruct> EndColor { get; set; }

        public FSharpOption<decimal> CenterValue { get; set; }

        public FSharpOption<decimal> FixedMinValue { get; set; }

        public FSharpOption<decimal> FixedMaxValue { get; set; }
    }
}
