using System.Linq;
using Newtonsoft.Json;

namespace Morph.DataDrivers.OpenAi
{
    /// <summary>
    /// The reply of a chat completion request ("chat/completions"): the choices the model returned and the
    /// token usage of the request.
    /// </summary>
    public class ChatCompletionResponse
    {
        [JsonProperty("choices")]
        public ChatCompletionChoice[] Choices { get; set; }

        [JsonProperty("usage")]
        public ChatCompletionUsage Usage { get; set; }

        /// <summary>
        /// The message text of the first choice; null when the reply holds no choice.
        /// </summary>
        [JsonIgnore]
        public string FirstOrDefaultResponse => Choices?.FirstOrDefault()?.Message?.Content;
    }

    public class ChatCompletionChoice
    {
        [JsonProperty("message")]
        public ChatCompletionMessage Message { get; set; }
    }

    public class ChatCompletionMessage
    {
        [JsonProperty("content")]
        public string Content { get; set; }
    }

    public class ChatCompletionUsage
    {
        [JsonProperty("prompt_tokens")]
        public int? PromptTokens { get; set; }

        [JsonProperty("completion_tokens")]
        public int? CompletionTokens { get; set; }
    }
}
