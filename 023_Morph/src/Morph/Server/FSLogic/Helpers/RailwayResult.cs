using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// The two-track result the import steps of the gateway keystore hand on: good (tag 0) with its value, or bad
    /// (tag 1) with the exception of the first step that failed.
    /// </summary>
    public static class RailwayResult
    {
        [Serializable]
        public sealed class RResult<T>
        {
            private RResult(int tag, T good, Exception bad)
            {
                this.Tag = tag;
                this._good = good;
                this._bad = bad;
            }

            public int Tag { get; }

            public T _good { get; }

            public Exception _bad { get; }

            public static RResult<T> NewGood(T value) => new RResult<T>(0, value, null);

            public static RResult<T> NewBad(Exception ex) => new RResult<T>(1, default, ex);

            public FSharpResult<T, Exception> AsSimpleResult() =>
                this.Tag == 0 ? FSharpResult<T, Exception>.NewOk(this._good) : FSharpResult<T, Exception>.NewError(this._bad);
        }
    }
}
