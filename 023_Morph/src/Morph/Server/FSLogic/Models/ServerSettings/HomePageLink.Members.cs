namespace Morph.Server.FSLogic.Models.ServerSettings;

/// <summary>
/// The members of <see cref="HomePageLink"/> its callers use: built from a label and a URL, read
/// back as Text and Url.
/// </summary>
public sealed partial class HomePageLink
{
    public HomePageLink(string text, string url)
    {
        this.text = text;
        this.url = url;
    }

    public string Text => text;

    public string Url => url;

    public object Clone() => new HomePageLink(text, url);
}
