using System.Windows.Controls;

namespace App.Dialogs
{
    /// <summary>
    /// The base of the dialogs' image-and-text buttons (<see cref="ImageTextControl"/>): a button, which the pages
    /// hook by Click; the subclass fills its content and sets its template.
    /// </summary>
    internal abstract class IconLabelBase : Button
    {
    }
}
