using System;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace Editors
{
  internal sealed class ParameterizedSqlTextEditor : ParameterizedTextControl
  {
    private SqlDialectBase _sqlDialect;

    public ParameterizedSqlTextEditor()
    {
      // Parameter insertion is routed through InsertParameters so the text follows the current SQL
      // dialect.
      InsertParametersCallback = InsertParameters;
    }

    public SqlDialectBase GetSqlDialect()
    {
      return _sqlDialect;
    }

    public void SetSqlDialect(SqlDialectBase sqlDialect)
    {
      _sqlDialect = sqlDialect; ;
    }

    private string InsertParameters(string text)
    {
      // The dialect is read at insert time, so a later SetSqlDialect changes how the next insert
      // is done; with no dialect, the plain text insert is used.
      return GetSqlDialect() != null ? 
        // if a SQL dialect is provided do a proper parameter insert for that SQL dialect
        GetSqlDialect().InsertParameters(Global.Module.Parameters, text) : 
        // no sql dialect provided, do a normal text insert 
        Global.Module.Parameters.InsertInText(text, true);
    }

    public bool ValidateText(Action afterValidationOperation)
    {
      // Only a non-empty value is required; the SQL text itself is not checked.
      return ValidateRequired(Localizer.LocalizeString("ParameterRequiredFieldName"), afterValidationOperation);
    }

  }
}
