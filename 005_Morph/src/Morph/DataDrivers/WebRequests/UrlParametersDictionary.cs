#nullable disable
using System;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// Parameter names match case-insensitively, so "Page" and "page" share one value list.
    /// </summary>
    public sealed class UrlParametersDictionary : MultiValueDictionary<string>
    {
        public UrlParametersDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        internal void CopyFrom(UrlParametersDictionary urlParameters)
        {
            foreach (var item in urlParameters.Items)
            {
                // Replaces whole keys present in the source, keeps keys only here, and shares the
                // source's lists rather than copying them.
                this.Set(item.Key, item.Value);
            }
        }
    }
}
