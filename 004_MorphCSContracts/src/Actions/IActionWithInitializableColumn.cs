/*
 * Contract for actions that take a column name to initialize themselves with.
 */
namespace Morph.CSContracts.Actions
{
    public interface IActionWithInitializableColumn
    {
        void InitializeColumnName(string columnName);
    }
}
