/*
 * Adjusts the DB2 dialect for DB2 for i by inheriting Db2Dialect and overriding only a few
 * members. The constructor extends the inherited type-name sets and clears the system-schema list.
 * The overrides change the default text column type, publish a wider type catalogue with higher
 * limits, and turn truncation into a DELETE statement; everything else comes from Db2Dialect.
 */
using System;
using System.Collections.Generic;

using Morph.CSContracts.Queries;
using Morph.DataServices;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("DB2 for i (AS/400)")]
    public class Db2ForIDialect : Db2Dialect
    {
		//---------------------------------------------------------------
		public Db2ForIDialect()
		{
            // The Db2Dialect constructor runs before this body, so these Add calls extend the sets
            // it created instead of building new ones.
            NumberTypes.Add("DECFLOAT");

            TextTypes.Add("CHAR VARYING");
            TextTypes.Add("GRAPHIC VARYING");
            TextTypes.Add("DBCLOB");

            // The inherited schema list is replaced by a new empty set rather than cleared in
            // place.
            SystemSchemas = new HashSet<string>();
		}


        //------------------------------------------------------------------
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Number: return DataTypeDefinition.Create(this, "DOUBLE");
                case ColumnType.Date: return DataTypeDefinition.Create(this, "DATE");
                // Same as the DB2 mapping except for the default branch, which uses GRAPHIC
                // VARYING with parameter 255 instead of VARGRAPHIC.
                default: return DataTypeDefinition.CreateWithIntParameter(this, "GRAPHIC VARYING", 255);
            }
        }


        //------------------------------------------------------------------
        protected override DataType[] _GetDataTypes()
        {
            // This list is larger than the DB2 one. It adds CHAR VARYING, GRAPHIC VARYING, DBCLOB
            // and DECFLOAT, and raises the upper numbers on the character, graphic and DECIMAL
            // entries.
            DataType[] types = {
                DataType.CreateWithLength("CLOB", 1048576, 1048576),
                DataType.CreateWithLength("CHAR", 1, 32765),
                DataType.CreateWithLength("VARCHAR", 255, 32739),
                DataType.CreateWithLength("GRAPHIC", 1, 16382),
                DataType.CreateWithLength("VARGRAPHIC", 255, 16369),
    
                DataType.CreateWithLength("CHAR VARYING", 1, 16382),
                DataType.CreateWithLength("GRAPHIC VARYING", 255, 16369),
                DataType.CreateWithLength("DBCLOB", 1048576, 1048576),
    
                new DataType("INTEGER"),
                new DataType("SMALLINT"),
                new DataType("BIGINT"),
                DataType.CreateWithPrecisionAndScale("DECIMAL", 5, 0, 63, 63),
                DataType.CreateWithPrecisionAndScale("DECFLOAT", 5, 0, 63, 63),
    
                new DataType("REAL"),
                new DataType("DOUBLE"),

                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12),
                new DataType("XML"),
            };
            return types;
        }


        //------------------------------------------------------------------
        public override string GenerateTruncateTableCommand(DbTable table)
        {
            // IsTruncateSupported is still inherited as true, so a truncate request here produces
            // a plain DELETE FROM on the wrapped table name, with no IMMEDIATE keyword.
            return String.Format("DELETE FROM {0}", WrapDbTableName(table));
        }  
	}
}
