/*
 * Kind of body that a web request sends: JSON, text, form data or a file.
 */
namespace Morph.CSContracts
{
    public enum WebRequestBodyType
    {
        Json = 0,
        Text = 1,
        Form = 2,
        File = 3
    }
}
