/*
 * Parameter host that can hold an SQL dialect. It registers InsertDialectParameters in its
 * constructor. That method inserts the current application parameters into text through the
 * dialect when one is set, or through the parameter set's own InsertInText otherwise.
 */
namespace App.Views
{
    using System;
    using Morph.CSContracts.Database.SqlDialects;

    internal sealed class SqlDialectHost : ParameterHostBase
    {
        private SqlDialectBase dialect;

        public SqlDialectHost()
        {
            this.aawn(this.InsertDialectParameters);
        }

        public SqlDialectBase GetDialect()
        {
            return this.dialect;
        }

        public void SetDialect(SqlDialectBase e)
        {
            this.dialect = e;
        }

        private string InsertDialectParameters(string e)
        {
            if (this.GetDialect() != null)
            {
                return this.GetDialect().InsertParameters(AppContext2.bvz().Parameters, e);
            }

            // Used when no dialect has been set.
            return AppContext2.bvz().Parameters.InsertInText(e, true, null);
        }

        public bool ExecuteAction(Action e)
        {
            return this.aawl(StringResources.bcp(1620434737), e);
        }
    }
}
