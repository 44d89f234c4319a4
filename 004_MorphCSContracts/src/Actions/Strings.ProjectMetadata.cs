namespace Morph.CSContracts
{
    /// <summary>
    /// Resource texts and names ProjectMetadataAction reads from Strings: each entry is the stand-in marker made
    /// from its key alone ("#" + key); no text is known for them.
    /// </summary>
    public static partial class Strings
    {
        public const string ActionCapability = "#ActionCapability";
        public const string ActionEnabled = "#ActionEnabled";
        public const string ActionSettings = "#ActionSettings";
        public const string ActionType = "#ActionType";
        public const string ActionsLower = "#ActionsLower";
        public const string AndPossiblyColumnsDependent = "#AndPossiblyColumnsDependent";
        public const string CallCondition = "#CallCondition";
        public const string Category = "#Category";
        public const string ColumnsInATableDerivedFromTordaNixProject = "#ColumnsInATableDerivedFromTordaNixProject";
        public const string Comments = "#Comments";
        public const string ConnectorDisplayedType = "#ConnectorDisplayedType";
        public const string ConnectorName = "#ConnectorName";
        public const string ConnectorType = "#ConnectorType";
        public const string ConnectorsLower = "#ConnectorsLower";
        public const string DataConnectors = "#DataConnectors";
        public const string DataType = "#DataType";
        public const string DependencyTypes = "#DependencyTypes";
        public const string EvaluationErrors = "#EvaluationErrors";
        public const string ExternalProgram = "#ExternalProgram";
        public const string ForThisProject = "#ForThisProject";
        public const string FullName = "#FullName";
        public const string GroupsLower = "#GroupsLower";
        public const string InputFileDefinition = "#InputFileDefinition";
        public const string InputProject = "#InputProject";
        public const string IsExpression = "#IsExpression";
        public const string IsPassword = "#IsPassword";
        public const string IsShared = "#IsShared";
        public const string JumpAnonymized = "#JumpAnonymized";
        public const string Kind = "#Kind";
        public const string Label = "#Label";
        public const string ListOfTheT = "#ListOfTheT";
        public const string MetadataType = "#MetadataType";
        public const string MissingOnDiskOnly = "#MissingOnDiskOnly";
        public const string ModuleName = "#ModuleName";
        public const string ModulesLower = "#ModulesLower";
        public const string NativeType = "#NativeType";
        public const string No = "#No";
        public const string Notation = "#Notation";
        public const string ParameterName = "#ParameterName";
        public const string ParametersLower = "#ParametersLower";
        public const string PostFunction = "#PostFunction";
        public const string PreFunction = "#PreFunction";
        public const string Project = "#Project";
        public const string PropertyName = "#PropertyName";
        public const string PropertyValue = "#PropertyValue";
        public const string ReadTheProperties = "#ReadTheProperties";
        public const string SupportAsDataConnectorProvedPath = "#SupportAsDataConnectorProvedPath";
        public const string TableName = "#TableName";
        public const string TablesLower = "#TablesLower";
        public const string TargetModulePath = "#TargetModulePath";
        public const string TaskDescription = "#TaskDescription";
        public const string TaskDone = "#TaskDone";
        public const string TaskName = "#TaskName";
        public const string TaskPriority = "#TaskPriority";
        public const string ToDoListLower = "#ToDoListLower";
        public const string ToolTipActionDescription = "#ToolTipActionDescription";
        public const string UsageInModule = "#UsageInModule";
        public const string Yes = "#Yes";
        public const string rbproj = "#rbproj";
        public const string rbprojSemicolonrbdataset = "#rbprojSemicolonrbdataset";
    }
}
