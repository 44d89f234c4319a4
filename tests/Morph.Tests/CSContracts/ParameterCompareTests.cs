using System.Linq;
using Morph.CSContracts.Parameters;
using Xunit;

namespace Morph.Tests.CSContracts;

// The parameter editors tell whether the user changed anything by comparing their working copies with the module's
// parameters (ParameterComparer, as AdvancedParametersEditor.HasChanges does): a text parameter switched to several
// lines (TextParameter.MultiLine, which its editor sets) is a change to keep.
public class ParameterCompareTests
{
    [Fact]
    public void A_text_parameter_switched_to_several_lines_differs_from_the_module_one()
    {
        var saved = new ParameterCollection { new TextParameter("Note", "hello") };
        var edited = saved.Clone();
        ((TextParameter)edited[0]).MultiLine = true;

        Assert.False(edited.SequenceEqual(saved, new ParameterComparer(false)));
    }

    // A file uploads parameter restricted to file types with no type listed takes any file (IsExtensionAllowed), after
    // the project is saved and opened again too.
    [Fact]
    public void An_uploads_parameter_with_no_types_listed_takes_any_file_once_read_back()
    {
        var read = new FileUploadsParameter();
        read.Read(new FileUploadsParameter("Files") { RestrictFileTypes = true }.Save("FileUploadsParameter"));

        Assert.True(read.IsExtensionAllowed(".csv"));
    }

    // A run given a multiple choice parameter's value (IWriteableParameter.AssignText, as a run session's assigned
    // parameters and a [Call] set it) that names one choice twice is refused with the text given, not the value the
    // parameter had.
    [Fact]
    public void A_multiple_choice_given_one_choice_twice_is_refused_with_the_text_given()
    {
        var parameter = new MultipleChoiceParameter("Regions", "b") { Values = { new ParameterValueListItem { Value = "a" }, new ParameterValueListItem { Value = "b" } } };

        var error = parameter.AssignText("a,a");

        Assert.Contains("\"a,a\"", error.Value.Message);
    }
}
