/*
 * Builds a multipart/mixed HTTP body from parts given at construction, each part producing
 * HttpContent with its own Content-Type and Content-Disposition headers. CreateHttpContent asks
 * every part for new content in the given order, so the same object can produce a body more than
 * once.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Morph.DataDrivers.Tableau.RestApi;

public class MultipartRequestContent : IRequestContent
{
    private AbstractPart[] content;

    public MultipartRequestContent(params AbstractPart[] content)
    {
        this.content = content;
    }

    public HttpContent CreateHttpContent()
    {
        // A new 32-hex-digit boundary from a fresh Guid is made on every call.
        var boundary = Guid.NewGuid().ToString("N");
        MultipartContent multipartContent = new MultipartContent("mixed", boundary);
        // A null content array makes Array.ForEach throw ArgumentNullException.
        Array.ForEach(content, a => multipartContent.Add(a.GetContent()));
        return multipartContent;
    }

    public abstract class AbstractPart
    {
        protected readonly string _contentType;
        protected readonly string _contentDesposition;

        /// <summary>
        /// Both header values must be non-empty, else ArgumentException.
        /// </summary>
        protected AbstractPart(string contentType, string contentDesposition)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                throw new ArgumentException("Value cannot be null or empty", nameof(contentType));
            }

            if (string.IsNullOrEmpty(contentDesposition))
            {
                throw new ArgumentException("Value cannot be null or empty", nameof(contentDesposition));
            }

            this._contentType = contentType;
            this._contentDesposition = contentDesposition;
        }

        public abstract HttpContent GetContent();
    }

    public class ByteArrayPart : AbstractPart
    {
        private readonly byte[] content;
        private readonly int offset;
        private readonly int count;

        public ByteArrayPart(string contentType, string contentDesposition, byte[] content, int offset, int count)
            : base(contentType, contentDesposition)
        {
            this.content = content;
            this.offset = offset;
            this.count = count;
        }

        public override HttpContent GetContent()
        {
            // ByteArrayContent throws when offset and count fall outside the array; only that
            // slice is sent.
            var content = new ByteArrayContent(this.content, this.offset, this.count);
            // TryAddWithoutValidation adds the disposition string as given without parsing it, and
            // its false result is ignored.
            content.Headers.TryAddWithoutValidation("Content-Disposition", _contentDesposition);
            // The media type must be bare, with no parameters, or MediaTypeHeaderValue throws
            // FormatException.
            content.Headers.ContentType = new MediaTypeHeaderValue(_contentType);
            return content;
        }
    }

    public class StringPart : AbstractPart
    {
        private readonly string content;
        private readonly Encoding encoding;
        private readonly string mediaType;

        public StringPart(string contentType, string contentDesposition, string content, Encoding encoding = null,
            string mediaType = null)
            : base(contentType, contentDesposition)
        {
            this.content = content;
            this.encoding = encoding;
            this.mediaType = mediaType;
        }

        public override HttpContent GetContent()
        {
            // A null encoding means UTF-8 and a null mediaType means text/plain for StringContent.
            var content = new StringContent(this.content, this.encoding, this.mediaType);
            content.Headers.TryAddWithoutValidation("Content-Disposition", _contentDesposition);
            // This replaces the Content-Type StringContent built from mediaType and encoding, so
            // the charset it carried is dropped; encoding still decides the bytes.
            content.Headers.ContentType = new MediaTypeHeaderValue(_contentType);
            return content;
        }
    }
}
