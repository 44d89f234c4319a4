/*
 * Describes a connection to a SQLite database file and runs SQL against it. The stored file name
 * is resolved to an absolute path, escaped and built into a version 3 connection string, which the
 * other operations request each time they open a connection. ExecuteNonQuery and ExecuteScalar
 * each open and close their own connection. BeginTransaction returns a transaction whose
 * connection stays open while the InTransaction methods run on it, and CommitTransaction or
 * RollbackTransaction closes it. Read, Save and Clone carry the file name through XML and copies,
 * and CreateDatabaseFile writes a new empty database file.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("SQLite")]
    [SystemAttribute(KnownSystem.Sqlite)]
    public partial class SQLiteDataConnector : DbDataConnectorBase
    {
        /// <summary>
        /// Relative or rooted path of the database file, as configured; GetFullFileName decides how
        /// it is resolved.
        /// </summary>
        private string fileNameValue = String.Empty;
        /// <summary>
        /// Passed straight into the connection string, so with the default of true, opening a
        /// connection to a missing file fails instead of creating the file.
        /// </summary>
        private bool failIfMissingValue = true;

        public SQLiteDataConnector()
        {
        }

        public string FileName { get { return fileNameValue; } set { fileNameValue = value; } }
        public bool FailIfMissing { get { return failIfMissingValue; } set { failIfMissingValue = value; } }

        /// <summary>
        /// Always reads as null and discards assignments; the database is identified by FileName
        /// instead.
        /// </summary>
        public override string DatabaseName
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        /// <summary>
        /// Order matters: the path is resolved before it is escaped, and the custom properties are
        /// added after the fixed DataSource, Version and FailIfMissing settings, so they are
        /// applied last. The string is rebuilt on every call, so changes to FileName take effect on
        /// the next connection.
        /// </summary>
        public override string GetConnectionString()
        {
            var fullFileName = GetFullFileName(FileName);
            fullFileName = FileSystemUtil.EscapeSqliteDatabasePath(fullFileName);
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = fullFileName,
                Version = 3,
                FailIfMissing = FailIfMissing
            };

            AddCustomPropertiesToBuilder(builder);

            return builder.ConnectionString;
        }

        /// <summary>
        /// Rooted paths come back unchanged. A relative name such as data\app.db throws for a
        /// shared connector; otherwise it is passed with Project.FilePath to
        /// ContractsUtil.SafeGetFullPath.
        /// </summary>
        public string GetFullFileName(string fileName)
        {
            if (Path.IsPathRooted(fileName))
                return fileName;
            if (IsShared) throw new Exception("Relative paths are not supported by shared connectors. Please update your configuration to use an absolute path to the database file.");
            return ContractsUtil.SafeGetFullPath(fileName, Project.FilePath);
        }

        public override DbProviderFactory GetFactory()
        {
            return SQLiteFactory.Instance;
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            FileName = XmlUtil.GetXAttributeValue(data, "FileName", true);
        }

        public override XElement Save(string name)
        {
            var el = base.Save(name);
            el.Add(XmlUtil.CreateAttribute("FileName", FileName));
            return el;
        }

        public override DataConnectorBase Clone()
        {
            var clone = Clone<SQLiteDataConnector>();
            clone.FileName = FileName;
            clone.FailIfMissing = FailIfMissing;
            return clone;
        }

        /// <summary>
        /// With overwrite false, an existing file raises an exception; with true, the file is
        /// deleted first. Missing parent directories are created before SQLiteConnection.CreateFile
        /// writes the new empty file.
        /// </summary>
        public static void CreateDatabaseFile(string fullFilePath, bool overwrite = false)
        {
            if (File.Exists(fullFilePath))
            {
                if (overwrite)
                    File.Delete(fullFilePath);
                else
                    throw new Exception("Database file already exists");
            }
            String path = Path.GetDirectoryName(fullFilePath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            SQLiteConnection.CreateFile(fullFilePath);
        }

        /// <summary>
        /// Always overwrites, so any existing database at the resolved path is replaced by an empty
        /// one.
        /// </summary>
        public void Create()
        {
            CreateDatabaseFile(GetFullFileName(FileName), true);
        }

        /// <summary>
        /// Runs the command as a reader and hands the reader to the callback. If the callback
        /// throws, the command is cancelled before the exception is rethrown unchanged, and the
        /// reader is disposed either way.
        /// </summary>
        private T createReaderAndExecuteScalar<T>(SQLiteCommand c, Func<SQLiteDataReader, T> processDataReader)
        {
            using (SQLiteDataReader reader = c.ExecuteReader())
            {
                try
                {
                    return processDataReader(reader);
                }
                catch (Exception)
                {
                    c.Cancel();
                    throw;
                }
            }
        }

        /// <summary>
        /// Opens a new connection for this one statement and closes it afterwards. Parameters are
        /// added in enumeration order, and null means none.
        /// </summary>
        public void ExecuteNonQuery(string sql, IEnumerable<SQLiteParameter> parameters = null)
        {
            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    if (parameters != null)
                        foreach (var p in parameters)
                            cmd.Parameters.Add(p);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Uses the same connection handling as ExecuteNonQuery and returns whatever the command's
        /// ExecuteScalar returns.
        /// </summary>
        public object ExecuteScalar(string sql, IEnumerable<SQLiteParameter> parameters = null)
        {
            object result;
            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    if (parameters != null)
                        foreach (var p in parameters)
                            cmd.Parameters.Add(p);
                    result = cmd.ExecuteScalar();
                }
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Compares only Name and FileName, using ordinal case-sensitive string equality; any
        /// object that is not a SQLiteDataConnector gives false.
        /// </summary>
        public override bool AreConnectionSettingsEqual(object obj)
        {
            var connector = obj as SQLiteDataConnector;
            return connector != null && (Name == connector.Name && FileName == connector.FileName);
        }

        /// <summary>
        /// The opened connection belongs to the returned transaction and stays open until
        /// CommitTransaction or RollbackTransaction closes it.
        /// </summary>
        public SQLiteTransaction BeginTransaction()
        {
            var connection = new SQLiteConnection(GetConnectionString());
            connection.Open();
            return connection.BeginTransaction();
        }

        /// <summary>
        /// Commits, then closes the connection opened by BeginTransaction; if Commit throws, the
        /// close is not reached.
        /// </summary>
        public void CommitTransaction(SQLiteTransaction transaction)
        {
            transaction.Commit();
            transaction.Connection.Close();
        }

        public void RollbackTransaction(SQLiteTransaction transaction)
        {
            transaction.Rollback();
            transaction.Connection.Close();
        }

        /// <summary>
        /// Runs on the transaction's connection and neither opens nor closes it, so
        /// BeginTransaction must come first and a commit or rollback must follow.
        /// </summary>
        public void ExecuteNonQueryInTransaction(SQLiteTransaction transaction, string sql, IEnumerable<SQLiteParameter> parameters = null)
        {
            using (var cmd = new SQLiteCommand(sql, transaction.Connection))
            {
                if (parameters != null)
                    foreach (var p in parameters)
                        cmd.Parameters.Add(p);
                cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalarInTransaction(SQLiteTransaction transaction, string sql, IEnumerable<SQLiteParameter> parameters = null)
        {
            object result;
            using (var cmd = new SQLiteCommand(sql, transaction.Connection))
            {
                if (parameters != null)
                    foreach (var p in parameters)
                        cmd.Parameters.Add(p);
                result = cmd.ExecuteScalar();
            }
            return result;
        }

        /// <summary>
        /// Writes one paragraph naming FileName as stored, without resolving it to a full path.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var p = new Paragraph("Connector to SQLite database file");
            p.AddFileName(FileName);
            subsection.Items.Add(p);
        }
    }
}
