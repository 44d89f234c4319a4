/*
 * Holds a non-empty string with an optional encoding and media type, and builds a new
 * StringContent from them each time HTTP content is requested.
 */
using Morph.CSContracts.Util;
using System.Net.Http;
using System.Text;

namespace Morph.DataDrivers.Tableau.RestApi;

public class StringRequestContent : IRequestContent
{
    private readonly string _content;
    private readonly Encoding _encoding;
    private readonly string _mediaType;

    public StringRequestContent(string content, Encoding encoding = null, string mediaType = null)
    {
        StringUtil.EnsureNonEmptyStringArgument(content, "content");
        _content = content;
        _encoding = encoding;
        _mediaType = mediaType;
    }

    public HttpContent CreateHttpContent()
    {
        // A null encoding or media type falls back to the StringContent defaults.
        return new StringContent(_content, _encoding, _mediaType);
    }
}
