using DuckDB.NET.Data;
using System;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Connector for DuckDB databases or files
    /// </summary>
    [DisplayName("DuckDB")]
    [Capabilities.SystemAttribute(new[] { Capabilities.KnownSystem.DuckDb })]
    public class DuckDbDataConnector : DbDataConnectorBase
    {
        /// <summary>
        /// The extensions of a DuckDB database file: the one a new file is given (the connection editor appends it
        /// to a name that has neither), and the general one the editor accepts as well.
        /// </summary>
        public const string DefaultDucDbExtension = ".duckdb";
        public const string DefaultDbExtension = ".db";

        /// <summary>
        /// The filter of the file dialog that names a new database file (both extensions, then all files).
        /// </summary>
        public const string DefaultDataFileFilter = "DuckDB files (*.duckdb *.db)|*.duckdb;*.db|All files (*.*)|*.*";

        private string _fileName = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DuckDbDataConnector()
        {
        }

        /// <summary>
        /// Gets/sets the file name
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Overrides the base and does nothing (always returns null and ignores assigned values)
        /// </summary>
        public override string DatabaseName
        {
            get
            {
                // DuckDB is addressed by file alone, so there is no database name to store or
                // compare.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets the connection string
        /// </summary>
        /// <returns></returns>
        public override string GetConnectionString()
        {
            // The stored FileName may be relative, while the connection string needs the resolved
            // path.
            var fullFileName = GetFullFileName(FileName);

            DuckDBConnectionStringBuilder builder = new DuckDBConnectionStringBuilder
            {
                DataSource = fullFileName
            };

            // Custom properties are added after DataSource is set, so a custom entry for the same
            // key replaces the resolved file path.
            AddCustomPropertiesToBuilder(builder);

            return builder.ConnectionString;
        }
        /// <summary>
        /// Gets the full file name of the file - so string is fully qualified
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetFullFileName(string fileName)
        {
            //If file name is rooted, i.e. has a drive and path, then
            //it is already fully qualified. Just return it.
            if (Path.IsPathRooted(fileName))
            {
                return fileName;
            }
            //Can't support a relative path if this is a shared data connector because
            //it wouldn't have a project, so code would blow up when trying to combine
            //the base path of the project with the file name.
            if (IsShared)
            {
                throw new Exception("Cannot use relative path when this is Shared data connector because there's no project to get base path of. Please use actual full path instead.");
            }
            return ContractsUtil.SafeGetFullPath(fileName, Project.FilePath);
        }
        /// <summary>
        /// Gets the provider factory
        /// </summary>
        /// <returns></returns>
        public override DbProviderFactory GetFactory()
        {
            return DuckDBClientFactory.Instance;
        }

        /// <summary>
        /// Reads the connector data
        /// </summary>
        /// <param name="data"></param>
        public override void Read(XElement data)
        {
            base.Read(data);
            // Read must stay symmetric with Save: the attribute name FILE_NAME is shared by both
            // and must not change on one side only.
            FileName = XmlUtil.GetXAttributeValue(data, "FILE_NAME", true, false);
        }

        /// <summary>
        /// Saves the connector data
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override XElement Save(string name)
        {
            XElement lRetval = base.Save(name);
            // SAVE UNIQUE PROPERTIES:
            lRetval.Add(XmlUtil.CreateAttribute("FILE_NAME", FileName));
            return lRetval;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override DataConnectorBase Clone()
        {
            // The base clone copies only shared settings; FileName is specific to this type and
            // has to be copied here.
            DuckDbDataConnector lRetval = Clone<DuckDbDataConnector>();
            lRetval.FileName = FileName;
            return lRetval;
        }

        /// <summary>
        /// Creates an empty database file
        /// </summary>
        public static void CreateDatabaseFile(string fullFilePath, bool overwrite = false)
        {
            // Without overwrite, an existing file is never touched and the call fails instead, so
            // data is not lost silently.
            if (File.Exists(fullFilePath))
            {
                if (overwrite)
                {
                    File.Delete(fullFilePath);
                }
                else
                {
                    throw new Exception("File already exists");
                }
            }

            var dirPath = Path.GetDirectoryName(fullFilePath);

            // The connection open below fails when the parent directory is missing, so it is
            // created first.
            if(!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // Instantiate the DuckDBConnection before opening it
            using (var conn = new DuckDBConnection(new DuckDBConnectionStringBuilder() { DataSource = fullFilePath }.ConnectionString))
            {
                // Opening the connection is what makes DuckDB write the file, so the connection is
                // opened and closed without running any command.
                conn.Open(); //Creates a blank database file
            }
        }

        /// <summary>
        /// Creates an empty database file
        /// </summary>
        public void Create()
        {
            // Always overwrites: any existing file at the resolved path is deleted before the new
            // empty database is created.
            CreateDatabaseFile(GetFullFileName(FileName), true);
        }

        /// <summary>
        /// Compares Connection Settings
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool AreConnectionSettingsEqual(object obj)
        {
            DuckDbDataConnector lDataConnector = obj as DuckDbDataConnector;
            bool lRetval = lDataConnector != null;
            if (lRetval)
            {
                // Two connectors match only when both the name and the stored FileName string
                // match; the same file written once as relative and once as absolute compares
                // unequal.
                lRetval = Name == lDataConnector.Name;
                lRetval &= FileName == lDataConnector.FileName;
            }
            return lRetval;
        }

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            Paragraph paragraph = new Paragraph("File: ");
            paragraph.AddFileName(FileName);
            subsection.Items.Add(paragraph);
        }
    }
}
