namespace Views
{
    /// <summary>
    /// Labels of the dependency lists and the AI chat panel (a resource class the tree does not hold; each label is
    /// read off its name).
    /// </summary>
    internal static class LabelResources
    {
        public const string Depends_On_Shared_Connector = "Depends on shared connector";
        public const string Depends_On_Connector = "Depends on connector";
        public const string Output_Dependent_Processes = "Dependent processes";
        public const string Output_Used_By_Processes = "Used by processes";
        public const string Output_This_Group_Depends_On = "This group depends on";
        public const string Ai_Chat_Reset_Message = "Chat reset";
    }
}
