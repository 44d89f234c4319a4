using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.OpenAi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Drivers;

public class OpenAiLlmDriverTests
{
    /// <summary>
    /// A chat completion against an OpenAI-compatible server on 127.0.0.1: the driver posts the model, the
    /// system prompt and the user text to chat/completions with the key in the Authorization header, and reads the
    /// answer and the token usage from the reply.
    /// </summary>
    [Fact]
    public async Task Completion_posts_the_prompts_and_reads_the_answer()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.RawUrl, context.Request.Headers["Authorization"],
                JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(
                "{\"choices\":[{\"index\":0,\"message\":{\"role\":\"assistant\",\"content\":\"Yes.\"}}]," +
                "\"usage\":{\"prompt_tokens\":12,\"completion_tokens\":2,\"total_tokens\":14}}"));
            context.Response.Close();
            return seen;
        });
        var connector = new OpenAiCompatibleDataConnector { BaseUrl = baseUrl + "/v1", ApiKey = "k-1", ModelName = "tiny" };
        using var driver = new OpenAiLlmDriver(connector);

        var reply = await driver.CreateCompletion("Be brief.", "Ready?", null, null, CancellationToken.None);

        var (url, authorization, body) = await served;
        Assert.Equal("/v1/chat/completions", url);
        // The key goes in the Authorization header (its scheme is the one HeaderAuthStrategy writes).
        Assert.EndsWith(" k-1", authorization);
        Assert.Equal("tiny", (string)body["model"]);
        Assert.Equal("Be brief.", (string)body["messages"]![0]!["content"]);
        Assert.Equal("Ready?", (string)body["messages"]![1]!["content"]![0]!["text"]);
        Assert.Equal("Yes.", reply.FirstOrDefaultResponse);
        Assert.Equal((2, 12), (reply.Usage.CompletionTokens, reply.Usage.PromptTokens));
    }

    /// <summary>
    /// The model picker of the ChatGPT connector editor (OpenAiLlmDriver.GetAvailableModels) lists the "id" of each
    /// entry under "data" in the reply of the server's models route.
    /// </summary>
    [Fact]
    public async Task Model_list_names_the_id_of_each_model()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(
                "{\"object\":\"list\",\"data\":[{\"id\":\"tiny\",\"object\":\"model\"},{\"id\":\"small\",\"object\":\"model\"}]}"));
            context.Response.Close();
            return context.Request.RawUrl;
        });
        using var driver = new OpenAiLlmDriver(new OpenAiCompatibleDataConnector { BaseUrl = baseUrl + "/v1", ApiKey = "k-1" });

        var models = await driver.GetAvailableModels(CancellationToken.None);

        Assert.Equal("/v1/models", await served);
        Assert.Equal(new[] { "tiny", "small" }, models);
    }
}
