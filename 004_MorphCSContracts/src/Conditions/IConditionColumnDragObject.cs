/*
 * A read-only description of a column or expression: its name, database and native type, missing
 * flag, expression text and display image.
 */
namespace Morph.CSContracts.Conditions
{
    public interface IConditionColumnDragObject
    {
        string Name { get; }
        bool IsExpression { get; }
        Morph.CSContracts.DbColumnType Type { get; }
        bool IsMissing { get; }
        string NativeType { get; }
        string Expression { get; }
        System.Windows.Media.ImageSource Image { get; }
    }
}
