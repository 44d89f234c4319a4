namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts the append and "Ask AI" steps show in their descriptions, validation messages and documentation.
    /// </summary>
    public static class VocabularyPOC
    {
        public const string AP_WithTable = "with table";
        public const string AP_AddTable = "Add table";
        public const string AP_AsNewRowsBelow = "as new rows below";
        public const string AP_AddColumnsFromTable = "Add the columns from table";
        public const string AP_AsNewColumns = "as new columns";
        public const string AP_ControlAIvoice = "Control the AI voice";
        public const string AP_AIcompletion = "AI completion";
        public const string AP_UseGenAI = "Use generative AI";
        public const string AIprompt = "AI prompt";
        public const string SystemPrompt = "System prompt";
        public const string UserPrompt = "User prompt";
    }

    /// <summary>
    /// Property names of web and cloud settings shown in validation messages.
    /// </summary>
    public static class VocabularyWeb
    {
        public const string Settings = "Settings";
    }

    /// <summary>
    /// Property names of resource lists shown in validation messages.
    /// </summary>
    public static class VocabularyRES
    {
        public const string AttachmentNames = "Attachment names";
    }

    /// <summary>
    /// XML names the append and "Ask AI" steps save their settings under.
    /// </summary>
    public static class XmlAtt
    {
        public const string Attribute_Position = "Position";
        public const string Attribute_SystemPromptText = "SystemPromptText";
        public const string Attribute_UserPromptText = "UserPromptText";
        public const string Attribute_AddColumnsWithUsageInfo = "AddColumnsWithUsageInfo";
        public const string Attribute_MaximumLengthTokens = "MaximumLengthTokens";
        public const string Element_AttachmentNames = "AttachmentNames";
    }
}
