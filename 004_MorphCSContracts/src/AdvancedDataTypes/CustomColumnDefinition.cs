/*
 * Holds the full SQL type text of a custom column and returns it unchanged as its SQL expression;
 * null or whitespace text is rejected when the object is constructed.
 */
using System;

namespace Morph.CSContracts.AdvancedDataTypes
{
    public class CustomColumnDefinition : ColumnDefinitionBase
    {
        readonly string _definitionText;

        public CustomColumnDefinition(string definitionText)
        {
            if (string.IsNullOrWhiteSpace(definitionText))
                throw new ArgumentException("Must not be null or whitespace", nameof(definitionText));

            this._definitionText = definitionText;
        }

        private string DefinitionText
        {
            get { return this._definitionText; }
        }

        /// <summary>
        /// Returns the stored text exactly as given, without any dialect translation.
        /// </summary>
        public string GetSqlExpression()
        {
            return DefinitionText;
        }
    }
}
