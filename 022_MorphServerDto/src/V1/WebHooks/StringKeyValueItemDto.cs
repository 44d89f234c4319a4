/*
 * A string key and value, used for the query, path and header entries of webhook message content.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class StringKeyValueItemDto
{
    public string Key { get; set; }
    public string Value { get; set; }
}
