/*
 * A SQL text control whose parameter-insertion callback expands the module's global parameters
 * within the text. It uses the configured SQL dialect when one is set and the parameter
 * collection's own insertion otherwise, and it can check that some text was entered, using a
 * message stored in the resources.
 */
namespace Views {
    using System;
    using Morph.CSContracts.Database.SqlDialects;
    using Morph.CSContracts.Parameters;

    /// <summary>
    /// SqlEditor
    /// </summary>
    internal sealed class SqlEditor : Morph.Parameters.ParameterizedTextControl {

        private SqlDialectBase _sqlDialect;

        public SqlEditor() {
            InsertParametersCallback = new Func<string, string>(InsertParameters);
        }

        public SqlDialectBase GetSqlDialect() {
            return _sqlDialect;
        }

        public void SetSqlDialect(SqlDialectBase value) {
            _sqlDialect = value;
        }

        private string InsertParameters(string text) {
            if (GetSqlDialect() != null) {
                return GetSqlDialect().InsertParameters(Morph.Global.Module.Parameters, text);
            }
            return Morph.Global.Module.Parameters.InsertInText(text, true, null);
        }

        public bool ValidateRequiredText(Action onInvalid) {
            return ValidateRequired(ResourceStrings.GetString(-1197705130), onInvalid);
        }
    }
}
