/*
 * Holds the system metadata of a dataset file and moves it between three forms: XML attributes
 * (ReadSystemMetadata and SaveSystemMetadata), cell key-value rows for display (ToKeyValueList),
 * and new instances built by the factory methods. Dates are kept as strings in the "yyyy-MM-dd
 * HH:mm:ss.fff" format; the factories write them in that form and CellFromDate parses the same
 * form back into numeric date cells. Status is never stored in the XML: the caller passes it to
 * ReadSystemMetadata, and instances built by the other factories keep the enum default, Unknown.
 * CombineWithAdditive merges an earlier instance with a newer one when data is added to an
 * existing file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ProjectSignatures;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Dataset file metadata
    /// </summary>
    public partial class DatasetFileMetadata
    {
        /// <summary>
        /// Application
        /// </summary>
        public string Application { get; private set; }
        
        /// <summary>
        /// Creator
        /// </summary>
        public string Creator { get; private set; }
        
        /// <summary>
        /// Creator modified date
        /// </summary>
        public string CreatorModifiedDateUtc { get; private set; }

        /// <summary>
        /// Creator version
        /// </summary>
        public string CreatorVersion { get; private set; }

        /// <summary>
        /// Created date
        /// </summary>
        public string CreatedDateUtc { get; private set; }
        
        /// <summary>
        /// Modified date
        /// </summary>
        public string ModifiedDateUtc { get; private set; }
        
        /// <summary>
        /// Creator's account
        /// </summary>
        public string CreatorAccount { get; private set; }
        
        /// <summary>
        /// Run ID
        /// </summary>
        public string RunId { get; private set; }
        
        /// <summary>
        /// Total number of rows
        /// </summary>
        public int TotalRows { get; private set; }
        
        /// <summary>
        /// Total number of columns
        /// </summary>
        public int TotalColumns { get; private set; }
        
        /// <summary>
        /// Total number of encrypted columns
        /// </summary>
        public int EncryptedColumns { get; private set; }
        
        /// <summary>
        /// Whether it has analysis view
        /// </summary>
        public bool HasAnalysisView { get; private set; }
        
        /// <summary>
        /// Validated or not
        /// </summary>
        public SignatureStatus Status { get; private set; }


        /// <summary>
        /// Returns array of column names
        /// </summary>
        public static string[] GetColumnNames() => ImportDatasetAction.FileMetaColumnNames.GetAllFileMetaColumnNames();

        /// <summary>
        /// Converts to list of key-value pairs
        /// </summary>   
        public List<MetaKeyValuePair> ToKeyValueList()
        {
            // Builds one row per metadata property in a fixed order, 12 rows here plus the
            // validation row added below, 13 in all. Text properties go through CellFromText and
            // date properties through CellFromDate. Counts become number cells and the
            // analysis-view flag becomes a boolean cell.
            var vlist = new List<MetaKeyValuePair>
            {
                new MetaKeyValuePair()
                {
                    // The keys come from ImportDatasetAction.FileMetaColumnNames, so each row
                    // lines up with a column of that name.
                    Key = ImportDatasetAction.FileMetaColumnNames.Application,
                    Value = CellFromText(Application)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.Creator,
                    Value = CellFromText(Creator)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.CreatorModifiedDate,
                    Value = CellFromDate(CreatorModifiedDateUtc),
                    FormatHint = ColumnFormat.DateDDMMMYYYYHHMMSS
                },
                new MetaKeyValuePair()
                {
                    Key =ImportDatasetAction.FileMetaColumnNames.CreatorVersion,
                    Value = CellFromText(CreatorVersion)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.CreatedDate,
                    Value = CellFromDate(CreatedDateUtc),
                    FormatHint = ColumnFormat.DateDDMMMYYYYHHMMSS
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.ModifiedDate,
                    Value =CellFromDate(ModifiedDateUtc),
                    FormatHint = ColumnFormat.DateDDMMMYYYYHHMMSS
                },
                new MetaKeyValuePair()
                {
                    Key =ImportDatasetAction.FileMetaColumnNames.CreatorAccount,
                    Value = CellFromText(CreatorAccount)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.RunId,
                    Value = CellFromText(RunId)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.TotalRows,
                    Value = Cell.NewNumber(TotalRows)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.TotalColumns,
                    Value = Cell.NewNumber(TotalColumns)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.EncryptedColumns,
                    Value = Cell.NewNumber(EncryptedColumns)
                },
                new MetaKeyValuePair()
                {
                    Key = ImportDatasetAction.FileMetaColumnNames.AnalysisView,
                    Value = Cell.NewBoolean(HasAnalysisView)
                }
            };
            
            // Validation status
            vlist.Add(new MetaKeyValuePair()
            {
                Key = ImportDatasetAction.FileMetaColumnNames.MetadataValidation,
                Value = Status == SignatureStatus.Ok ? Cell.NewText("Metadata signature is valid") : Cell.NewError("Metadata signature is invalid")
            });
            
            // Only SignatureStatus.Ok gives the text row. Unknown and Invalid both give an error
            // cell, so the list always ends with exactly one validation row.
            return vlist;
        }

        /// <summary>
        /// Creates empty fields for all metadata columns
        /// </summary>   
        public static Field[] ToEmptyFields(int len)
            => ImportDatasetAction.FileMetaColumnNames.GetAllFileMetaColumnNames()
                .Select(n => new Field(n, new ConstantColumn(len, Cell.Nothing)))
                .ToArray();


        /// <summary>
        /// Reads metadata from XElement
        /// </summary>
        public static DatasetFileMetadata ReadSystemMetadata(XElement data, SignatureStatus status)
        {
            // A missing element yields null rather than an empty instance, so callers must handle
            // null.
            if (data == null)
                return null;

            // The attribute names match the ones SaveSystemMetadata writes, so a save and read
            // round trip restores every property except Status, which comes from the argument.
            // CreatorVersion is read with false as the last flag, matching the false it is written
            // with.
            return new DatasetFileMetadata()
            {
                Application = XmlUtil.GetXAttributeValue(data, "app", true, true),
                Creator = XmlUtil.GetXAttributeValue(data, "creator", true, true),
                CreatorModifiedDateUtc = XmlUtil.GetXAttributeValue(data, "creatorModifiedDateUTC", true, true),
                CreatorVersion = XmlUtil.GetXAttributeValue(data, "creatorVersion", true, false),
                CreatedDateUtc = XmlUtil.GetXAttributeValue(data, "createdDateUTC", true, true),
                ModifiedDateUtc = XmlUtil.GetXAttributeValue(data, "modifiedDateUTC", true, true),
                CreatorAccount = XmlUtil.GetXAttributeValue(data, "account", true, true),
                RunId = XmlUtil.GetXAttributeValue(data, "runID", true, true),
                TotalRows = XmlUtil.GetXAttributeIntValue(data, "rows", 0),
                TotalColumns = XmlUtil.GetXAttributeIntValue(data, "columns", 0),
                EncryptedColumns = XmlUtil.GetXAttributeIntValue(data, "encryptedColumns", 0),
                HasAnalysisView = XmlUtil.GetXAttributeBoolValue(data, "analysisView", false),
                Status = status
            };
        }

        /// <summary>
        /// Save as XElement
        /// </summary>       
        public XElement SaveSystemMetadata(string name)
        {
            // The element name comes from the caller. Only the attributes are fixed here.
            var result = new XElement(name);
            // String properties go through the helper with the same flags ReadSystemMetadata uses
            // when reading them back. Only CreatorVersion passes false.
            XmlUtil.AddStringAttributeIfNotEmpty(result, "app", Application, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "creator", Creator, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "creatorModifiedDateUTC", CreatorModifiedDateUtc, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "creatorVersion", CreatorVersion, false);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "createdDateUTC", CreatedDateUtc, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "modifiedDateUTC", ModifiedDateUtc, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "account", CreatorAccount, true);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "runID", RunId, true);
            // The counts and the flag are added directly, so these four attributes are present
            // whatever their values. XAttribute writes the bool as "true" or "false".
            result.Add(new XAttribute("rows", TotalRows));
            result.Add(new XAttribute("columns", TotalColumns));
            result.Add(new XAttribute("encryptedColumns", EncryptedColumns));
            result.Add(new XAttribute("analysisView", HasAnalysisView));            
            
            // Status is not written. A reader must obtain it separately and pass it to
            // ReadSystemMetadata.
            return result;
        }

        /// <summary>
        /// Combines additive metadata with an existing one.
        /// Creation date is taken from the existing (source) one.
        /// Modification date and account is taken from the additive one
        /// </summary>
        public static DatasetFileMetadata CombineWithAdditive(DatasetFileMetadata source,
            DatasetFileMetadata additive, 
            int totalRows, 
            int totalColumns)
        {
            // The additive side supplies most fields, so it is required. The source may be absent.
            if (additive == null)
                throw new ArgumentNullException(nameof(additive), "Additive metadata cannot be NULL");
            
            // With no earlier metadata the additive instance itself is returned unchanged. In that
            // case the totalRows and totalColumns arguments are ignored.
            if(source == null)
                return additive;

            // The modification time is the moment of combining, in the same format CellFromDate
            // parses.
            var date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            
            // Mixed ownership: creation date and analysis-view flag come from source; application,
            // creator, version, account, run id and encrypted-column count come from additive; row
            // and column totals come from the caller. Status is left at Unknown.
            return new DatasetFileMetadata()
            {
                Application = additive.Application,
                Creator = additive.Creator,
                CreatorModifiedDateUtc = additive.CreatorModifiedDateUtc,
                CreatorVersion = additive.CreatorVersion,
                CreatedDateUtc = source.CreatedDateUtc,
                ModifiedDateUtc = date,
                CreatorAccount = additive.CreatorAccount,
                RunId = additive.RunId,
                TotalRows = totalRows,
                TotalColumns = totalColumns,
                EncryptedColumns = additive.EncryptedColumns,
                HasAnalysisView = source.HasAnalysisView
            };
        }
        
        /// <summary>
        /// Creates an instance for non-metadata based stuff like quick export and the like.
        /// Most of fields are NULL
        /// </summary>
        public static DatasetFileMetadata CreateForQuickExport(int rowCnt, int colCnt, bool hasAnalysisView)
        {
            // Application text is built from the running version. The creator fields stay null
            // because no creator is involved.
            var appVersion = AppUtil.GetApplicationVersionString(null);

            var app = $"EasyMorph version {appVersion}";
            // One timestamp is used for both created and modified dates, so the two always match
            // on a fresh instance.
            var date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var account = Environment.UserDomainName + "\\" + Environment.UserName;

            // EncryptedColumns is fixed at 0, and Status stays at its default, Unknown.
            return new DatasetFileMetadata()
            {
                Application = app,
                Creator = null,
                CreatorModifiedDateUtc = null,
                CreatorVersion = null,
                CreatedDateUtc = date,
                ModifiedDateUtc = date,
                CreatorAccount = account,
                RunId = null,
                TotalRows = rowCnt,
                TotalColumns = colCnt,
                EncryptedColumns = 0,
                HasAnalysisView = hasAnalysisView
            }; 
        }
        
        /// <summary>
        /// Creates an instance for non-user initiated file generation
        /// </summary>
        public static DatasetFileMetadata CreateUserless(int rowCnt, int colCnt, bool hasAnalysisView)
        {
            // Same as CreateForQuickExport except that CreatorAccount is null, because no user is
            // tied to the file.
            var appVersion = AppUtil.GetApplicationVersionString(null);

            var app = $"EasyMorph version {appVersion}";
            var date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // Created and modified dates share one timestamp. EncryptedColumns is 0 and Status
            // stays Unknown.
            return new DatasetFileMetadata()
            {
                Application = app,
                Creator = null,
                CreatorModifiedDateUtc = null,
                CreatorVersion = null,
                CreatedDateUtc = date,
                ModifiedDateUtc = date,
                CreatorAccount = null,
                RunId = null,
                TotalRows = rowCnt,
                TotalColumns = colCnt,
                EncryptedColumns = 0,
                HasAnalysisView = hasAnalysisView
            }; 
        }
        
        /// <summary>
        /// Creates cell with value that can be text or nothing
        /// </summary>      
        internal static Cell CellFromText(string dts)
        {
            // Null, empty and whitespace-only text all become an empty cell rather than a text
            // cell, so "  " shows as nothing.
            if(String.IsNullOrWhiteSpace(dts))
                return Cell.Nothing;
            return Cell.NewText(dts);
        }
        
        /// <summary>
        /// Creates cell with value that can be an Excel-like date number or nothing
        /// </summary>      
        internal static Cell CellFromDate(string dts)
        {
            // Absent dates become an empty cell, like text.
            if(String.IsNullOrWhiteSpace(dts))
                return Cell.Nothing;
            // Only the exact stored format is accepted. A value without the three millisecond
            // digits fails to parse.
            var success = DateTime.TryParseExact(dts,
                "yyyy-MM-dd HH:mm:ss.fff",
                null,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out var dt);
            
            // ToOADate gives days as a whole part plus the time of day as a fraction; noon adds
            // 0.5. The value is cast to decimal for a number cell, which the FormatHint in
            // ToKeyValueList then displays as a date. Unparseable text becomes an empty cell, not
            // an error.
            if (success)
                return Cell.NewNumber((decimal)dt.ToOADate());
            else
                return Cell.Nothing;
        }

        /// <summary>
        /// Returns the signature text only for a ProjectSignatureVerificationResult.ValidSignature.
        /// A null result and any other result type both give NotSignedMessage.
        /// </summary>
        internal static string DescribeVerification(ProjectSignatureVerificationResult pvr)
        {
            if(pvr is null)
                return ProjectSignatureVerificationResult.ValidSignature.NotSignedMessage;
            
            if(pvr is ProjectSignatureVerificationResult.ValidSignature vs)
                return vs.SignatureString;
            else
                return ProjectSignatureVerificationResult.ValidSignature.NotSignedMessage;
        }

        /// <summary>
        /// Validation status
        /// </summary>
        public enum SignatureStatus
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Valid
            /// </summary>
            Ok = 1,

            /// <summary>
            /// Invalid
            /// </summary>
            Invalid = 2
        }
    }
}
