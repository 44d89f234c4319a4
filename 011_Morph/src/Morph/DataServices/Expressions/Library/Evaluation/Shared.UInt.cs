using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation
{
    public static partial class Shared
    {
        /// <summary>
        /// Some only when Helper.isIntegral holds and the value fits in uint. For example, 65.0
        /// gives Some 65, while -1 and 2.5 give None.
        /// </summary>
        public static FSharpOption<uint> ToOptionalUInt(decimal x)
        {
            if (Helper.isIntegral(x) && x >= 0m && x <= uint.MaxValue)
            {
                return FSharpOption<uint>.Some((uint)x);
            }
            return FSharpOption<uint>.None;
        }
    }
}
