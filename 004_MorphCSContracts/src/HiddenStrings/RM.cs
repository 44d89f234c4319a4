namespace Morph.CSContracts
{
    /// <summary>
    /// Resource strings read as RM.&lt;group&gt;.&lt;key&gt; (attribute names, captions, errors, documentation and file
    /// metadata names): each is the marker made from its group and key alone ("_" + group + "." + key); no text is decoded.
    /// </summary>
    public static class RM
    {
        public static class A
        {
            public const string AllColumns = "_A.AllColumns";
            public const string Columns = "_A.Columns";
            public const string DataConnector = "_A.DataConnector";
            public const string ImportCustomProperties = "_A.ImportCustomProperties";
            public const string ImportFileMetadata = "_A.ImportFileMetadata";
            public const string ImportMode = "_A.ImportMode";
            public const string Input = "_A.Input";
            public const string LinkSource = "_A.LinkSource";
            public const string Mode = "_A.Mode";
            public const string Password = "_A.Password";
            public const string ServerPath = "_A.ServerPath";
        }
        public static class R
        {
            public const string DataConnector = "_R.DataConnector";
            public const string InputFile = "_R.InputFile";
            public const string ServerPath = "_R.ServerPath";
        }
        public static class E
        {
            public const string NoColumnsSelectedAndAllColumsAreUnchecked = "_E.NoColumnsSelectedAndAllColumsAreUnchecked";
        }
        public static class DIS
        {
            public const string ImportFromOriginServer = "_DIS.ImportFromOriginServer";
            public const string ImportFromOriginServerMetadata = "_DIS.ImportFromOriginServerMetadata";
            public const string ImportMetadataFrom = "_DIS.ImportMetadataFrom";
            public const string ImportReadsColumns = "_DIS.ImportReadsColumns";
        }
        public static class DOC
        {
            public const string AndFilePath = "_DOC.AndFilePath";
            public const string AndFrom = "_DOC.AndFrom";
            public const string Column = "_DOC.Column";
            public const string Dot = "_DOC.Dot";
            public const string File = "_DOC.File";
            public const string ImportAsColumnSpecifiedByTheUser = "_DOC.ImportAsColumnSpecifiedByTheUser";
            public const string InputFile = "_DOC.InputFile";
            public const string InputFilesAreMerged = "_DOC.InputFilesAreMerged";
            public const string InputFromWhichTheColumnsAreLoaded = "_DOC.InputFromWhichTheColumnsAreLoaded";
            public const string MetaData = "_DOC.MetaData";
            public const string Path = "_DOC.Path";
        }
        public static class IFM
        {
            public const string AnalysisView = "_IFM.AnalysisView";
            public const string Application = "_IFM.Application";
            public const string CreatedDate = "_IFM.CreatedDate";
            public const string Creator = "_IFM.Creator";
            public const string CreatorAccount = "_IFM.CreatorAccount";
            public const string CreatorModifiedDate = "_IFM.CreatorModifiedDate";
            public const string CreatorVersion = "_IFM.CreatorVersion";
            public const string EncryptedColumns = "_IFM.EncryptedColumns";
            public const string MetadataValidation = "_IFM.MetadataValidation";
            public const string ModifiedDate = "_IFM.ModifiedDate";
            public const string RunId = "_IFM.RunId";
            public const string TotalColumns = "_IFM.TotalColumns";
            public const string TotalRows = "_IFM.TotalRows";
        }
    }
}
