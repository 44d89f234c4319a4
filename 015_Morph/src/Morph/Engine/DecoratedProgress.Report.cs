using System;

namespace Morph.Engine
{
    public partial class DecoratedProgress<Original, Mapped>
    {
        /// <summary>
        /// Maps the reported value with mapFn and hands it to the inner progress.
        /// </summary>
        public void Report(Original value)
        {
            mappedProgress.Report(mapFn.Invoke(value));
        }
    }
}
