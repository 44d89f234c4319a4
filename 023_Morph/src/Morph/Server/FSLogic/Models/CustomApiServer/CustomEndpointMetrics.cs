using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The request figures of one endpoint at one moment: the requests of the last 24 hours and the
    /// times of the last request and the last failure (None while there was none). Equal when every
    /// figure is equal.
    /// </summary>
    [Serializable]
    public sealed class CustomEndpointMetrics : IEquatable<CustomEndpointMetrics>
    {
        public CustomEndpointMetrics(long last24H, FSharpOption<DateTime> lastRequest, FSharpOption<DateTime> lastFailure)
        {
            Last24H = last24H;
            LastRequest = lastRequest;
            LastFailure = lastFailure;
        }

        public long Last24H { get; }

        public FSharpOption<DateTime> LastRequest { get; }

        public FSharpOption<DateTime> LastFailure { get; }

        public bool Equals(CustomEndpointMetrics other) =>
            other is not null && Last24H == other.Last24H && Equals(LastRequest, other.LastRequest) && Equals(LastFailure, other.LastFailure);

        public override bool Equals(object obj) => Equals(obj as CustomEndpointMetrics);

        public override int GetHashCode() => HashCode.Combine(Last24H, LastRequest, LastFailure);
    }
}
