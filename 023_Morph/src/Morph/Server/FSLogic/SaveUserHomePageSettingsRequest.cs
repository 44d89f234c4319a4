using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// A change of the user home page's texts, background color and links; the images are changed
    /// on their own.
    /// </summary>
    [Serializable]
    public sealed class SaveUserHomePageSettingsRequest
    {
        public SaveUserHomePageSettingsRequest(string name, string title, string description, FSharpOption<string> backgroundColor, HomePageLink[] links)
        {
            Name = name;
            Title = title;
            Description = description;
            BackgroundColor = backgroundColor;
            Links = links ?? Array.Empty<HomePageLink>();
        }

        public string Name { get; }

        public string Title { get; }

        public string Description { get; }

        public FSharpOption<string> BackgroundColor { get; }

        public HomePageLink[] Links { get; }
    }
}
