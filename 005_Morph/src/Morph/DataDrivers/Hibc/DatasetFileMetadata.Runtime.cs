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
    public partial class DatasetFileMetadata
    {
        /// <summary>
        /// Creates an instance from runtime
        /// </summary>        
        public static DatasetFileMetadata CreateFromRuntime(
            string runtimeName, 
            Project proj,
            string runSessionId,
            int rowCnt, 
            int colCnt,
            int encryptedColCnt,
            bool hasAnalysisView)
        {
            // The three factory methods stamp CreatedDateUtc and ModifiedDateUtc with the same
            // value, in the exact format CellFromDate parses.
            var appVersion = AppUtil.GetApplicationVersionString(null);

            var app = $"{runtimeName} version {appVersion}";
            // proj must not be null; it is dereferenced here without a check.
            var creator = proj.FileNameWithExtension;
            // CreatorVersion receives the project signature description, not a version. A missing
            // or unsigned verification result gives NotSignedMessage.
            var creatorCheckSum = DescribeVerification(proj.VerificationResult);
            // CreatorModifiedDateUtc receives the editor's LastEdited value, or null when the
            // project has no editor.
            var creatorAppVersion = proj.Editor?.LastEdited;
            
            var account = Environment.UserDomainName + "\\" + Environment.UserName;
            // UTC is formatted without a zone marker, so readers must treat the text as UTC by
            // convention. Milliseconds are kept with three digits.
            var date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");

            return new DatasetFileMetadata()
            {
                Application = app,
                Creator = creator,
                CreatorModifiedDateUtc = creatorAppVersion,
                CreatorVersion = creatorCheckSum,
                CreatedDateUtc = date,
                ModifiedDateUtc = date,
                CreatorAccount = account,
                RunId = runSessionId,
                TotalRows = rowCnt,
                TotalColumns = colCnt,
                EncryptedColumns = encryptedColCnt,
                HasAnalysisView = hasAnalysisView
            }; 
        }
    }
}
