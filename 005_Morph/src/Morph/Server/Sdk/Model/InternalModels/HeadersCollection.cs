using System;
using System.Collections;
using System.Collections.Generic;

namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>The extra headers of one request. A header added twice keeps the last value.</summary>
    public class HeadersCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Add(string header, string value)
        {
            if (header == null)
            {
                throw new ArgumentNullException(nameof(header));
            }
            headers[header] = value;
        }

        public void AddRange(HeadersCollection other)
        {
            if (other == null)
            {
                return;
            }
            foreach (var pair in other)
            {
                Add(pair.Key, pair.Value);
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => headers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
