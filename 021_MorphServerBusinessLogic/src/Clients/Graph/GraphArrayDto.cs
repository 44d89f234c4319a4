using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphArrayDto<T>
{
    [JsonProperty("value")]
    public T[] Values { get; set; }
}
