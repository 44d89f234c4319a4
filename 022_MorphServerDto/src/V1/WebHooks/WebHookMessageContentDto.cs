/*
 * An HTTP request as received by a webhook: method, path, body as a Base64 string, and query, path
 * and header entries. The entries are lists of key-value pairs that start empty, so a repeated key
 * such as a header sent twice can be kept. IsBase64Encoded and PushDateTime may be null.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using System;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookMessageContentDto
{
    public List<StringKeyValueItemDto> QueryStringParameters { get; set; } = [];
    public List<StringKeyValueItemDto> PathParameters { get; set; } = [];
    public List<StringKeyValueItemDto> Headers { get; set; } = [];
    public string BodyBase64 { get; set; }
    public string Path { get; set; }
    public string HttpMethod { get; set; }
    public bool? IsBase64Encoded { get; set; }
    public DateTime? PushDateTime { get; set; }
}
