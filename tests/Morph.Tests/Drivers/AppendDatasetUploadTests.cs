using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.Sdk.Client;
using Morph.Server.WebConsole.Helper;
using Xunit;

namespace Morph.Tests.Drivers;

// A dataset append as the extended server client sends it (a JSON form field beside the pushed file) is read by the
// web console's append action: on its route, and read by its upload reader under the name it asks for ("appendDatasetDto").
public class AppendDatasetUploadTests
{
    private sealed class CaptureHandler : HttpMessageHandler
    {
        public byte[] Body = null!;
        public string ContentType = null!;
        public string Path = null!;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Path = request.RequestUri!.AbsolutePath;
            Body = await request.Content!.ReadAsByteArrayAsync(cancellationToken);
            ContentType = request.Content.Headers.ContentType!.ToString();
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{}") };
        }
    }

    [Fact]
    public async Task The_append_definition_reaches_the_server_under_the_name_it_reads()
    {
        var handler = new CaptureHandler();
        var restClient = new MorphServerRestClient(new HttpClient(handler), new Uri("http://localhost/"), null, null, default);
        await new ExtendedApiEndpoints(restClient).AppendDataset(null, "default", "data.dset", "part.dset", new AppendDatasetDto(),
            (stream, ct) => stream.WriteAsync(new byte[] { 1, 2, 3 }, ct).AsTask(), new ProtectionOtpToken("none", ""), CancellationToken.None);

        var controller = typeof(Morph.Server.WebConsole.Controllers.Api.V1.DatasetOperationsApiController);
        var route = controller.GetCustomAttributes(typeof(Microsoft.AspNetCore.Mvc.RouteAttribute), false).Cast<Microsoft.AspNetCore.Mvc.RouteAttribute>().Single().Template
                    + "/" + controller.GetMethod("AppendDataset")!.GetCustomAttributes(typeof(Microsoft.AspNetCore.Mvc.HttpPostAttribute), false).Cast<Microsoft.AspNetCore.Mvc.HttpPostAttribute>().Single().Template;
        Assert.True(new Microsoft.AspNetCore.Routing.Template.TemplateMatcher(Microsoft.AspNetCore.Routing.Template.TemplateParser.Parse(route),
            new Microsoft.AspNetCore.Routing.RouteValueDictionary()).TryMatch(handler.Path, new Microsoft.AspNetCore.Routing.RouteValueDictionary()));

        var context = new DefaultHttpContext();
        context.Request.ContentType = handler.ContentType;
        context.Request.Body = new MemoryStream(handler.Body);
        var found = false;
        await FileStreamingHelper.StreamSingleFile(context.Request, async (input, _, _, _, _, form) =>
        {
            await input.CopyToAsync(Stream.Null);
            found = form.TryGetDto<Morph.Server.Dto.V1.DatasetOperations.AppendDatasetDto>("appendDatasetDto", out _);
        });
        Assert.True(found);
    }
}
