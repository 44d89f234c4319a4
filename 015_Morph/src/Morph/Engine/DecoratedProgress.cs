using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    /// <summary>
    /// An IProgress where the consumer is F#.
    /// </summary>
    /// <typeparam name="Original">The original type being reported. This is what the
    /// <see cref="IProgress{Original}"/> is receiving.</typeparam>
    /// <typeparam name="Mapped">The second type that is being reported. This is what
    /// the <see cref="IProgress{Mapped}"/> holds</typeparam>
    [Serializable()]
    public partial class DecoratedProgress<Original, Mapped> : IProgress<Original>
    {
        /// <summary>
        /// Reports are passed to this inner progress only after conversion, so it never sees a
        /// value of the original type.
        /// </summary>
        internal IProgress<Mapped> mappedProgress;
        /// <summary>
        /// An F# function value rather than a delegate, since the consumer is F#; it maps each
        /// reported original value to the mapped type.
        /// </summary>
        internal FSharpFunc<Original, Mapped> mapFn;
    }
}
