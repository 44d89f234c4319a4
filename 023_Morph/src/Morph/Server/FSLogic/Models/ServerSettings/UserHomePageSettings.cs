namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

/// <summary>
/// The deployment-wide user home page: its name, title, description, background color, the stored
/// logo and hero images (file name and content type) and the custom links. A new setting has empty
/// texts, no color, no images and no links.
/// </summary>
[Serializable]
public sealed class UserHomePageSettings
{
    public UserHomePageSettings()
        : this(string.Empty, string.Empty, string.Empty, FSharpOption<string>.None,
            FSharpOption<string>.None, FSharpOption<string>.None, FSharpOption<string>.None, FSharpOption<string>.None,
            Array.Empty<HomePageLink>())
    {
    }

    public UserHomePageSettings(string name, string title, string description, FSharpOption<string> backgroundColor,
        FSharpOption<string> logoFileName, FSharpOption<string> logoContentType,
        FSharpOption<string> heroFileName, FSharpOption<string> heroContentType,
        HomePageLink[] links)
    {
        Name = name;
        Title = title;
        Description = description;
        BackgroundColor = backgroundColor;
        LogoFileName = logoFileName;
        LogoContentType = logoContentType;
        HeroFileName = heroFileName;
        HeroContentType = heroContentType;
        Links = links ?? Array.Empty<HomePageLink>();
    }

    public string Name { get; }

    public string Title { get; }

    public string Description { get; }

    public FSharpOption<string> BackgroundColor { get; }

    public FSharpOption<string> LogoFileName { get; }

    public FSharpOption<string> LogoContentType { get; }

    public FSharpOption<string> HeroFileName { get; }

    public FSharpOption<string> HeroContentType { get; }

    public HomePageLink[] Links { get; }

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes. Missing texts read as empty, missing optional values
    /// as None and a missing link list as no links.
    /// </summary>
    public static UserHomePageSettings NewFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        FSharpOption<string> optional(string elementName)
        {
            var value = (string)element.Element(elementName);
            return value == null ? FSharpOption<string>.None : FSharpOption<string>.Some(value);
        }

        var links = (element.Element("Links")?.Elements("Link") ?? Enumerable.Empty<XElement>())
            .Select(x => new HomePageLink((string)x.Element("Text") ?? string.Empty, (string)x.Element("Url") ?? string.Empty))
            .ToArray();

        return new UserHomePageSettings(
            (string)element.Element("Name") ?? string.Empty,
            (string)element.Element("Title") ?? string.Empty,
            (string)element.Element("Description") ?? string.Empty,
            optional("BackgroundColor"),
            optional("LogoFileName"),
            optional("LogoContentType"),
            optional("HeroFileName"),
            optional("HeroContentType"),
            links);
    }

    /// <summary>
    /// Optional values are written only when set, so reading them back keeps None.
    /// </summary>
    public XElement ToXml(string name)
    {
        var element = new XElement(name,
            new XElement("Name", Name ?? string.Empty),
            new XElement("Title", Title ?? string.Empty),
            new XElement("Description", Description ?? string.Empty));

        void addOptional(string elementName, FSharpOption<string> value)
        {
            if (FSharpOption<string>.get_IsSome(value))
            {
                element.Add(new XElement(elementName, value.Value));
            }
        }

        addOptional("BackgroundColor", BackgroundColor);
        addOptional("LogoFileName", LogoFileName);
        addOptional("LogoContentType", LogoContentType);
        addOptional("HeroFileName", HeroFileName);
        addOptional("HeroContentType", HeroContentType);

        element.Add(new XElement("Links",
            Links.Select(l => new XElement("Link", new XElement("Text", l.Text ?? string.Empty), new XElement("Url", l.Url ?? string.Empty)))));

        return element;
    }
}
