using Morph.CSContracts;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A task's project parameters as the tasks API shows them: a column selector keeps its mode (the project model's
// single and multiple column selectors) and its selected columns.
public class TaskDtoBuilderTests
{
    [Fact]
    public void A_multiple_column_selector_parameter_keeps_its_mode_and_columns()
    {
        var parameter = new MorphParameterColumnSelector("cols", "Columns", "", "Region;Total", ColumnSelectorParameterMode.MultipleColumnSelector, ";");

        var dto = Assert.IsType<ProjectTypedParameterDetailsDto.ColumnSelector>(
            TaskDtoBuilder.Detect(parameter, "Region;Total", TaskDtoBuilder.ParameterConversationMode.Extended));

        Assert.Equal(ColumnSelectorModeDto.MultipleColumn, dto.Mode);
        Assert.Equal(new[] { "Region", "Total" }, dto.SelectedValues);
    }
}
