/*
 * Sends a caller-supplied stream as the body of an integrator request, with optional content type
 * and charset headers and a retry flag fixed at construction.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Morph.DataDrivers.Integrators;
 
internal sealed class StreamCommandObject : IntegratorCommandObject
{
    public StreamCommandObject(Stream bytes, bool canBeRetried)
    {
        _bytes = bytes;
        _canBeRetried = canBeRetried;
    }
    private readonly bool _canBeRetried;
    private readonly Stream _bytes;
    private string? _mediaType;
    private Encoding? _encoding;
    public override bool CanRetry => _canBeRetried;
    public string? GetContentType()
    {
        return _mediaType;
    }
    public void SetContentType(string? value)
    {
        _mediaType = value;
    }
    public Encoding? GetCharset()
    {
        return _encoding;
    }
    public void SetCharset(Encoding? value)
    {
        _encoding = value;
    }
    public override HttpContent? CreateCommandContent()
    {
        // Rewinding before each build lets a retried request resend the whole body; the stream
        // must therefore be seekable, since setting Position on one that is not throws.
        _bytes.Position = 0;
        var content = new StreamContent(_bytes);
        // The charset is attached only together with a content type; a blank type sends neither.
        if (!string.IsNullOrWhiteSpace(GetContentType()))
        {
            content.Headers.ContentType = new MediaTypeHeaderValue(GetContentType()!);
            if (GetCharset() != null)
                content.Headers.ContentType.CharSet = GetCharset()!.WebName;
        }
        return content;
    }
}
