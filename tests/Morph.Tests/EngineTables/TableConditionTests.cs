using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The table condition of conditional actions (TableCondition.getResult): a condition formula on
/// the action's input.
/// </summary>
public class TableConditionTests
{
    private static TableCondition.TableConditionConfig Config(TableCondition.TableConditionMode mode, string condition, params decimal[] amounts)
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var action = new HaltAction();
        table.Actions.Add(action);
        var cells = System.Array.ConvertAll(amounts, a => Cell.NewNumber(a));
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Amount", Compression.compressCells(CancellationToken.None, cells)) })
        };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
        return new TableCondition.TableConditionConfig(mode, condition, action, context, TableCondition.TableCondutionInput.First);
    }

    // A formula with a field reference needs the field's compiled form, whose lookup key is a
    // hidden string here (see FormulaModuleTests); the row loops are reached through field-free
    // formulas only, which are checked once.
    [Fact]
    public void A_field_free_condition_is_checked_once_and_must_give_a_boolean()
    {
        var holds = TableCondition.getResult(Config(TableCondition.TableConditionMode.NewConditionAllRows(false), "2 > 1", 1m, 3m));
        var fails = TableCondition.getResult(Config(TableCondition.TableConditionMode.NewConditionAnyRow(false), "1 > 2", 1m, 3m));

        Assert.True(holds.Item1.IsPositive);
        Assert.True(fails.Item1.IsNegative);
        Assert.ThrowsAny<System.Exception>(() => TableCondition.getResult(Config(TableCondition.TableConditionMode.NewConditionAnyRow(false), "1 + 2", 1m)));
    }

    [Fact]
    public void A_condition_that_gives_no_boolean_fails_with_its_message()
    {
        var error = Assert.ThrowsAny<System.Exception>(() => TableCondition.getResult(Config(TableCondition.TableConditionMode.NewConditionAllRows(false), "1 + 2", 1m)));

        Assert.StartsWith("Invalid output from function:", error.Message);
    }
}
