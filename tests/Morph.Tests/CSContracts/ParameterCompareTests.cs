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
}
