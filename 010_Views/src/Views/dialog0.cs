/*
 * Substitutes the module's parameters into a parameterized text control's text, using a settable
 * SQL dialect when one is set and generic text insertion otherwise.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.MorphServer;
using Morph.FileManager;

namespace Views
{
    internal sealed class SqlParameterTextControl : Morph.Parameters.ParameterizedTextControl
    {
        SqlDialectBase sqlDialect;
        public SqlParameterTextControl()
        {
            // Registering the callback here lets the base control route its parameter substitution
            // through the dialect check below.
            InsertParametersCallback = InsertParametersInText;
        }
        public SqlDialectBase GetSqlDialect()
        {
            return sqlDialect;
        }
        public void SetSqlDialect(SqlDialectBase b)
        {
            sqlDialect = b;
        }
        string InsertParametersInText(string b)
        {
            // A null dialect falls back to the module parameters' own InsertInText.
            if (GetSqlDialect() != null)
                return GetSqlDialect().InsertParameters(Global.Module.Parameters, b);
            return Global.Module.Parameters.InsertInText(b, true, null);
        }
        public bool ValidateRequiredParameters(Action b)
        {
            // Required-parameter validation is keyed to "URL" and passes the given action through
            // unchanged.
            return ValidateRequired("URL", b);
        }
    }
}
