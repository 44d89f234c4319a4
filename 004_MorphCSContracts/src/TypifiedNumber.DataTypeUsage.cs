namespace Morph.CSContracts
{
    public partial class TypifiedNumber
    {
        // This TypifiedNumber keeps no data type: the bounds come with ValidateProperties.
        public TypifiedNumber(DataTypeUsage usage) : this(TypifiedNumberType.Number)
        {
        }
    }
}
