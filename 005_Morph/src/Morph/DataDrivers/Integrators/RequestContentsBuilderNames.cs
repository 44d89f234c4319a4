namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// The names the drivers give the body step of a request (<see cref="IRequestContentsBuilder.WithBody(object)"/>).
    /// </summary>
    public static class RequestContentsBuilderNames
    {
        /// <summary>The body as JSON (the Slack bot driver's name).</summary>
        public static IResponseHandlerBuilder AsjSon(this IRequestContentsBuilder builder, object body) => builder.WithBody(body);
    }
}
