using System;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// Where a server space file can be reached: <c>Ok</c> with the local path the server resolved
    /// it to, or <c>HttpFallback</c> when the file must go through the server's HTTP API (another
    /// space, or no server context). F#-compiled union shape, as its callers read it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ServerFileResolveResult : IEquatable<ServerFileResolveResult>
    {
        public static class Tags
        {
            public const int Ok = 0;
            public const int HttpFallback = 1;
        }

        private static readonly ServerFileResolveResult _httpFallback = new _HttpFallback();

        internal ServerFileResolveResult()
        {
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ServerFileResolveResult NewOk(string fullFilePath) => new Ok(fullFilePath);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ServerFileResolveResult HttpFallback => _httpFallback;

        public bool IsOk => this is Ok;

        public bool IsHttpFallback => this is _HttpFallback;

        public int Tag => this is Ok ? Tags.Ok : Tags.HttpFallback;

        public bool Equals(ServerFileResolveResult other)
        {
            if (other is null)
                return false;
            if (Tag != other.Tag)
                return false;
            return this is not Ok ok || string.Equals(ok.fullFilePath, ((Ok)other).fullFilePath, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => obj is ServerFileResolveResult other && Equals(other);

        public override int GetHashCode() => this is Ok ok ? HashCode.Combine(Tags.Ok, ok.fullFilePath) : Tags.HttpFallback;

        public override string ToString() => this is Ok ok ? $"Ok \"{ok.fullFilePath}\"" : "HttpFallback";

        [Serializable]
        public sealed class Ok : ServerFileResolveResult
        {
            internal Ok(string fullFilePath)
            {
                this.fullFilePath = fullFilePath;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string fullFilePath { get; }
        }

        [Serializable]
        internal sealed class _HttpFallback : ServerFileResolveResult
        {
        }
    }
}
