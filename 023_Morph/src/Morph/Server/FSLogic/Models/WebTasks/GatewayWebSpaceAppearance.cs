using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A logo of a web space, by the address of its original image.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceImageRef
    {
        public WebSpaceImageRef(string originalUrl)
        {
            this.originalUrl = originalUrl;
        }

        // ReSharper disable once InconsistentNaming
        public string originalUrl { get; }
    }

    /// <summary>
    /// How a web space looks to its users: the welcome screen title and text, the logo and the
    /// header background colour.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebSpaceAppearance
    {
        public GatewayWebSpaceAppearance(string welcomeScreenTitle, MessageText welcomeScreenText,
            FSharpOption<WebSpaceImageRef> image, FSharpOption<string> backgroundColor)
        {
            this.welcomeScreenTitle = welcomeScreenTitle;
            this.welcomeScreenText = welcomeScreenText;
            this.image = image;
            this.backgroundColor = backgroundColor;
        }

        // ReSharper disable InconsistentNaming
        public string welcomeScreenTitle { get; }

        public MessageText welcomeScreenText { get; }

        public FSharpOption<WebSpaceImageRef> image { get; }

        public FSharpOption<string> backgroundColor { get; }
        // ReSharper restore InconsistentNaming
    }
}
