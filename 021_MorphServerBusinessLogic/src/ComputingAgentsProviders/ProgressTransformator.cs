using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    /// <summary>
    /// A progress sink that maps each reported value to another type and passes it on to the target
    /// sink; a value the mapping turns into None is dropped.
    /// </summary>
    public class ProgressTransformator<TSource, TTarget> : IProgress<TSource>
    {
        private readonly Func<TSource, FSharpOption<TTarget>> _transform;
        private readonly IProgress<TTarget> _target;

        public ProgressTransformator(Func<TSource, FSharpOption<TTarget>> transform, IProgress<TTarget> target)
        {
            _transform = transform ?? throw new ArgumentNullException(nameof(transform));
            _target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void Report(TSource value)
        {
            var mapped = _transform(value);
            if (FSharpOption<TTarget>.get_IsSome(mapped))
            {
                _target.Report(mapped.Value);
            }
        }
    }
}
