/*
 * Substitutes module parameters into the control's text, using the assigned SQL dialect when one
 * is set and the module's parameter collection otherwise.
 */
using System;

namespace CatalogBrowser
{
    sealed class DialectParameterizedTextControl : Morph.Parameters.ParameterizedTextControl
    {
        Morph.CSContracts.Database.SqlDialects.SqlDialectBase dialect;

        public DialectParameterizedTextControl()
        {
            // Registering the callback in the constructor routes every parameter insertion through
            // the dialect check below.
            InsertParametersCallback = InsertParametersIntoText;
        }

        public Morph.CSContracts.Database.SqlDialects.SqlDialectBase GetDialect() => dialect;
        public void SetDialect(Morph.CSContracts.Database.SqlDialects.SqlDialectBase value) { dialect = value; }
        string InsertParametersIntoText(string text)
        {
            // When no dialect is set, falls through to the generic insertion.
            if (GetDialect() != null)
                return GetDialect().InsertParameters(Morph.Global.Module.Parameters, text);
            return Morph.Global.Module.Parameters.InsertInText(text, true, null);
        }

        public bool ValidateRequiredWithAction(Action action)
        {
            // Passes a message from the string table and the given action to the base
            // required-parameter check.
            return ValidateRequired(StringTable.ixx(-1869776142), action);
        }
    }
}
