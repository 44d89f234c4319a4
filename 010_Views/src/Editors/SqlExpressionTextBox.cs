/*
 * An expression text box whose validator inserts the current project's parameters, through the
 * assigned SQL dialect when one is set.
 */
using Morph.CSContracts.Database.SqlDialects;
using System;

namespace Editors
{
    internal sealed class SqlExpressionTextBox : ExpressionTextBox
    {
        private SqlDialectBase sqlDialect;

        /// <summary>
        /// The dialect is read on each validation, so a later SetSqlDialect takes effect. With no
        /// dialect set, the project parameters are inserted directly.
        /// </summary>
        public SqlExpressionTextBox()
            : base()
            => SetValidator((x) =>
                (GetSqlDialect() != null)
                    ? GetSqlDialect().InsertParameters(CommandContext.GetCurrentProject().Parameters, x)
                    : CommandContext.GetCurrentProject().Parameters.InsertInText(x, true, null));

        public SqlDialectBase GetSqlDialect()
            => sqlDialect;

        public void SetSqlDialect(SqlDialectBase x)
            => sqlDialect = x;

        public bool ExecuteWithParameters(Action x)
            => BindShortcut(ResourceLookup.GetString(167649332), x);
    }
}
