namespace Morph.CSContracts
{
    /// <summary>
    /// Resource texts and names ProjectMetadataAction reads from Strings: each entry is the stand-in marker made
    /// from its key alone ("_" + key); no text is known for them.
    /// </summary>
    public static partial class Strings
    {
        public const string ActionCapability = "_ActionCapability";
        public const string ActionEnabled = "_ActionEnabled";
        public const string ActionSettings = "_ActionSettings";
        public const string ActionType = "_ActionType";
        public const string ActionsLower = "_ActionsLower";
        public const string AndPossiblyColumnsDependent = "_AndPossiblyColumnsDependent";
        public const string CallCondition = "_CallCondition";
        public const string Category = "_Category";
        public const string ColumnsInATableDerivedFromTordaNixProject = "_ColumnsInATableDerivedFromTordaNixProject";
        public const string Comments = "_Comments";
        public const string ConnectorDisplayedType = "_ConnectorDisplayedType";
        public const string ConnectorName = "_ConnectorName";
        public const string ConnectorType = "_ConnectorType";
        public const string ConnectorsLower = "_ConnectorsLower";
        public const string DataConnectors = "_DataConnectors";
        public const string DataType = "_DataType";
        public const string DependencyTypes = "_DependencyTypes";
        public const string EvaluationErrors = "_EvaluationErrors";
        public const string ExternalProgram = "_ExternalProgram";
        public const string ForThisProject = "_ForThisProject";
        public const string FullName = "_FullName";
        public const string GroupsLower = "_GroupsLower";
        public const string InputFileDefinition = "_InputFileDefinition";
        public const string InputProject = "_InputProject";
        public const string IsExpression = "_IsExpression";
        public const string IsPassword = "_IsPassword";
        public const string IsShared = "_IsShared";
        public const string JumpAnonymized = "_JumpAnonymized";
        public const string Kind = "_Kind";
        public const string Label = "_Label";
        public const string ListOfTheT = "_ListOfTheT";
        public const string MetadataType = "_MetadataType";
        public const string MissingOnDiskOnly = "_MissingOnDiskOnly";
        public const string ModuleName = "_ModuleName";
        public const string ModulesLower = "_ModulesLower";
        public const string NativeType = "_NativeType";
        public const string No = "_No";
        public const string Notation = "_Notation";
        public const string ParameterName = "_ParameterName";
        public const string ParametersLower = "_ParametersLower";
        public const string PostFunction = "_PostFunction";
        public const string PreFunction = "_PreFunction";
        public const string Project = "_Project";
        public const string PropertyName = "_PropertyName";
        public const string PropertyValue = "_PropertyValue";
        public const string ReadTheProperties = "_ReadTheProperties";
        public const string SupportAsDataConnectorProvedPath = "_SupportAsDataConnectorProvedPath";
        public const string TableName = "_TableName";
        public const string TablesLower = "_TablesLower";
        public const string TargetModulePath = "_TargetModulePath";
        public const string TaskDescription = "_TaskDescription";
        public const string TaskDone = "_TaskDone";
        public const string TaskName = "_TaskName";
        public const string TaskPriority = "_TaskPriority";
        public const string ToDoListLower = "_ToDoListLower";
        public const string ToolTipActionDescription = "_ToolTipActionDescription";
        public const string UsageInModule = "_UsageInModule";
        public const string Yes = "_Yes";
        public const string rbproj = "_rbproj";
        public const string rbprojSemicolonrbdataset = "_rbprojSemicolonrbdataset";
    }
}
