/*
 * Pairs a display name with an image source. ToString returns the name, so controls that show an
 * item's string form display its name.
 */
using System.Windows.Media;
using Morph.CSContracts.Util;

internal sealed class ImageListItem
{
    public ImageListItem(string name, ImageSource image)
    {
        this.Name = name;
        this.Image = image;
    }

    private string _name = string.Empty;

    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    ImageSource _image;

    public ImageSource Image
    {
        get { return _image; }
        set { _image = value; }
    }

    public override string ToString()
    {
        return this.Name;
    }
}
