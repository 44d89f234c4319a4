/*
 * One gateway endpoint: id, name and URL. There are no JsonProperty attributes, so the JSON key
 * names follow the serializer settings.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class GatewayEndpointEnumerationItemDto {
    public string Id { get; set; }
    public string Name { get; set; }
    public string EndpointUrl { get; set; }
}
