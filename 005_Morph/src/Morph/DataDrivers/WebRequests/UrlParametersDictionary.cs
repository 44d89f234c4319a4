#nullable disable
using System;
using System.Collections.Generic;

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
                // Replaces whole keys present in the source, keeps keys only here, and copies the
                // source's lists rather than sharing them.
                this.Set(item.Key, new List<string>(item.Value));
            }
        }
    }
}
