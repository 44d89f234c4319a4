/*
 * Runs one SQL statement against an ODBC data source named by a DSN, with the user name and
 * password added to the connection string, and loads the whole result into memory as a Dataset.
 * Column names come from the reader, each value is converted to a Cell and appended to its
 * column's builder row by row, and the builders are turned into fields once the reader is
 * exhausted. Connection, command and reader are disposed by using blocks even if reading throws.
 */
using System.Data.Odbc;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.DataServices;

namespace Morph.DataDrivers.ODBC
{
    /// <summary>
    /// Communication code for ODBC data sources
    /// </summary>
    public class OdbcImportDriver
    {
        private OdbcDataSourceType _dsnType;
        private string _dsn;
        private string _sql;
        private string _uid;
        private string _pwd;

        public OdbcImportDriver(OdbcDataSourceType dsnType, string dsn, string statement, string Uid, string Pwd)
        {
            _dsnType = dsnType;
            _dsn = dsn;
            _sql = statement;

            _uid = Uid;
            _pwd = Pwd;
        }

        public Dataset LoadDataset()
        {
            Field[] fields;
            ColumnBuilder[] builders;

            int fieldCount;

            var connectionStringBuilder = new OdbcConnectionStringBuilder
            {
                Dsn = _dsn,
                ["Uid"] = _uid,
                ["Pwd"] = _pwd
            };

            int i, j;

            using (var conn = new OdbcConnection(connectionStringBuilder.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = _sql;
                    // CommandTimeout is in seconds, so 10800 allows the statement three hours.
                    cmd.CommandTimeout = 10800;
                    using (var reader = cmd.ExecuteReader())
                    {
                        fieldCount = reader.FieldCount;
                        builders = new ColumnBuilder[fieldCount];

                        for (i = 0; i < fieldCount; i++)
                        {
                            builders[i] = new ColumnBuilder(reader.GetName(i));
                        }


                        var converted = Cell.Nothing;

                        while (reader.Read())
                        {
                            for (j = 0; j < fieldCount; j++) 
                            {
                                // One variable is passed by ref for every cell, and its current
                                // value is added right after conversion.
                                TypeConverter.ObjectToCell(reader.GetValue(j), ref converted, false);
                                builders[j].Add(converted);
                            }
                        }

                        fields = DatasetModule.FromColumnBuilders(builders);
                    }
                }
            }

            return new Dataset(fields);
        }
    }
}
