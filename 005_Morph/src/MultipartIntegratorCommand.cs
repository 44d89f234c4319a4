/*
 * Builds a multipart request body from an optional text request and an optional stream. Each
 * becomes a part that is named when its part name has been set and unnamed otherwise. Part names
 * are set after construction and are read only when CreateCommandContent runs.
 */
using System;
using System.Net.Http;
using System.Text;
using Morph.CSContracts.Util;
using Newtonsoft.Json.Linq;
using System.IO;
using Morph.DataDrivers.Integrators;


sealed class MultipartIntegratorCommand : IntegratorCommandObject
{
    private readonly Stream MessageBody;
    private readonly string Request;
    private string FieldName;
    private string FileName;

    public MultipartIntegratorCommand(Stream messageBody, String request)
    {
        MessageBody = messageBody;
        Request = request;
    }

    /// <summary>
    /// A null token gives a null request, so no text part is added.
    /// </summary>
    public MultipartIntegratorCommand(Stream messageBody, JToken request) : this(messageBody, request?.ToString())
    {
    }

    public override bool CanRetry => true;

    public string GetStreamPartName()
    {
        return FileName;
    }

    public void SetStreamPartName(string fileName)
    {
        FileName = fileName;
    }

    public string GetTextPartName()
    {
        return FieldName;
    }

    public void SetTextPartName(string fieldName)
    {
        FieldName = fieldName;
    }

    public override HttpContent CreateCommandContent()
    {
        var content = new MultipartFormDataContent();
        // Only the media type changes, so the boundary parameter set by MultipartFormDataContent
        // stays in the header.
        content.Headers.ContentType.MediaType = "multipart/related";

        if (!String.IsNullOrWhiteSpace(Request))
        {
            if (!String.IsNullOrWhiteSpace(GetTextPartName()))
            {
                content.Add(new StringContent(Request, Encoding.UTF8, "text/xml"), GetTextPartName());
            }
            else
            {
                content.Add(new StringContent(Request, Encoding.UTF8, "text/xml"));
            }
        }

        if (MessageBody != null)
        {
            // Rewinding lets every call, including retries, send the stream from the start, so the
            // stream must be seekable.
            MessageBody.Position = 0;
            if (!String.IsNullOrWhiteSpace(GetStreamPartName()))
            {
                content.Add(new StreamContent(MessageBody), GetStreamPartName());
            }
            else
            {
                content.Add(new StreamContent(MessageBody));
            }
        }

        return content;
    }
}
