/*
 * A value and label pair for list parameters, where a null label falls back to the value, so
 * ("red") gives the label "red".
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class ListItemDto
    {
        public ListItemDto() { }

        public ListItemDto(string value, string label = null)
        {
            Value = value;
            Label = label ?? Value;
        }

        public string Value { get; set; }

        public string Label { get; set; }
    }
}
