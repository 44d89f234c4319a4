/// <summary>
/// Sends a stream as an integrator command whose HTTP content is the stream's bytes. The content
/// type is application/octet-stream, with the command's name added as a name parameter. Each
/// CreateCommandContent call rewinds the stream, so a retried command resends the whole body.
/// CanRetry returns the flag given at construction, which defaults to true.
/// </summary>
internal sealed class StreamCommand : Morph.DataDrivers.Integrators.IntegratorCommandObject
{
    private readonly System.IO.Stream content;
    private readonly string boundary;
    private readonly bool canRetry;

    //
    // Сводка:
    //     Создает новый экземпляр класса IntegratorCommandObject.
    //
    // Параметры:
    //   canRetry:
    //     Может ли команда спокойно вызываться повторно.
    public StreamCommand(
            System.IO.Stream stream,
            string name,
            bool canRetry = true)
    {
        if (stream == null) throw new System.ArgumentNullException("commandProgram");

        content = stream;
        // A whitespace-only name is rejected as well as null and empty ones.
        boundary = string.IsNullOrWhiteSpace(name) ?
                throw new System.ArgumentNullException("blockName") :
                name;
        this.canRetry = canRetry;
    }

    /// <summary>
    /// Each call builds a new name from import-file- and a fresh hyphenated GUID.
    /// </summary>
    public static StreamCommand Create(
            System.IO.Stream stream,
            bool canRetry)
    { return new StreamCommand(stream, "import-file-" + System.Guid.NewGuid().ToString("D"), canRetry); }

    public string GetBoundary()
    { return boundary; }

    public override bool CanRetry => canRetry;

    public override System.Net.Http.HttpContent CreateCommandContent()
    {
        // Setting Position needs a seekable stream, because a non-seekable Stream throws
        // NotSupportedException here.
        content.Position = 0;
        System.Net.Http.StreamContent streamContent = new System.Net.Http.StreamContent(content);
        streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        // The resulting header reads like application/octet-stream; name="import-file-…", carrying
        // the name as a parameter of the content type.
        streamContent.Headers.ContentType.Parameters.Add(
                new System.Net.Http.Headers.NameValueHeaderValue("name", boundary));
        return streamContent;
    }
}
