/*
 * Holds a title, description and optional image for one catalog entry. The title and description
 * are passed through the localizer once, in the constructor; the property setters store later
 * values as given, without localizing them.
 */
using System.Windows.Media;

using Morph.CSContracts.Localization;

internal sealed class CatalogItem2
{
    // Constructors

    public CatalogItem2(string? title, string? description, ImageSource? image = null) {
        Title = Localizer.Localize(this, title!);
        Description = Localizer.Localize(this, description!);
        Image = image;
    }

    // Properties

    public string Title {
        get => _title;
        set => _title = value;
    }
    public string Description {
        get => _description;
        set => _description = value;
    }
    public ImageSource? Image {
        get => _image;
        set => _image = value;
    } 

    // Fields

    private string _title = string.Empty;
    private string _description = string.Empty;
    private ImageSource? _image;
}
