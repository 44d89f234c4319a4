/*
 * Gives standard and custom column definitions a common base type.
 */
namespace Morph.CSContracts.AdvancedDataTypes
{
    public abstract class ColumnDefinitionBase
    {
        protected ColumnDefinitionBase()
        { }
    }
}
