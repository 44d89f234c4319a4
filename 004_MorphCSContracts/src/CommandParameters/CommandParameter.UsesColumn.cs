namespace Morph.CSContracts.CommandParameters
{
    public partial class CommandParameter
    {
        /// <summary>
        /// True when the parameter's value is taken from the named column.
        /// </summary>
        public bool UsesColumn(string columnName)
        {
            return Value != null && Value.Type == CommandParameterValueType.Column && Value.Value == columnName;
        }
    }
}
