/*
 * Kinds of input control for WebTask parameters; MultipleChoiceParameterDto sets MultipleChoice in
 * its constructor.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public enum ControlType
    {
        None = 0,
        TextOrNumber = 1,
        DatePicker = 2,
        FileUpload = 3,
        Checkbox = 4,
        FixedList = 5,
        MultipleChoice = 6
    }
}
