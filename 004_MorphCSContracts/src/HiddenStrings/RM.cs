namespace Morph.CSContracts
{
    /// <summary>
    /// Resource strings read as RM.&lt;group&gt;.&lt;key&gt; (attribute names, captions, errors, documentation and file
    /// metadata names): each is the marker made from its group and key alone ("#" + group + "." + key); no text is decoded.
    /// </summary>
    public static class RM
    {
        public static class A
        {
            public const string AllColumns = "#A.AllColumns";
            public const string Columns = "#A.Columns";
            public const string DataConnector = "#A.DataConnector";
            public const string ImportCustomProperties = "#A.ImportCustomProperties";
            public const string ImportFileMetadata = "#A.ImportFileMetadata";
            public const string ImportMode = "#A.ImportMode";
            public const string Input = "#A.Input";
            public const string LinkSource = "#A.LinkSource";
            public const string Mode = "#A.Mode";
            public const string Password = "#A.Password";
            public const string ServerPath = "#A.ServerPath";
        }
        public static class R
        {
            public const string DataConnector = "#R.DataConnector";
            public const string InputFile = "#R.InputFile";
            public const string ServerPath = "#R.ServerPath";
        }
        public static class E
        {
            public const string NoColumnsSelectedAndAllColumsAreUnchecked = "#E.NoColumnsSelectedAndAllColumsAreUnchecked";
        }
        public static class DIS
        {
            public const string ImportFromOriginServer = "#DIS.ImportFromOriginServer";
            public const string ImportFromOriginServerMetadata = "#DIS.ImportFromOriginServerMetadata";
            public const string ImportMetadataFrom = "#DIS.ImportMetadataFrom";
            public const string ImportReadsColumns = "#DIS.ImportReadsColumns";
        }
        public static class DOC
        {
            public const string AndFilePath = "#DOC.AndFilePath";
            public const string AndFrom = "#DOC.AndFrom";
            public const string Column = "#DOC.Column";
            public const string Dot = "#DOC.Dot";
            public const string File = "#DOC.File";
            public const string ImportAsColumnSpecifiedByTheUser = "#DOC.ImportAsColumnSpecifiedByTheUser";
            public const string InputFile = "#DOC.InputFile";
            public const string InputFilesAreMerged = "#DOC.InputFilesAreMerged";
            public const string InputFromWhichTheColumnsAreLoaded = "#DOC.InputFromWhichTheColumnsAreLoaded";
            public const string MetaData = "#DOC.MetaData";
            public const string Path = "#DOC.Path";
        }
        public static class IFM
        {
            public const string AnalysisView = "#IFM.AnalysisView";
            public const string Application = "#IFM.Application";
            public const string CreatedDate = "#IFM.CreatedDate";
            public const string Creator = "#IFM.Creator";
            public const string CreatorAccount = "#IFM.CreatorAccount";
            public const string CreatorModifiedDate = "#IFM.CreatorModifiedDate";
            public const string CreatorVersion = "#IFM.CreatorVersion";
            public const string EncryptedColumns = "#IFM.EncryptedColumns";
            public const string MetadataValidation = "#IFM.MetadataValidation";
            public const string ModifiedDate = "#IFM.ModifiedDate";
            public const string RunId = "#IFM.RunId";
            public const string TotalColumns = "#IFM.TotalColumns";
            public const string TotalRows = "#IFM.TotalRows";
        }
    }
}
