namespace Morph.CSContracts.Properties
{
    /// <summary>
    /// Texts of the Zendesk commands: descriptions, documentation pieces, the output columns of the user list
    /// and the property names of validation messages.
    /// </summary>
    public static partial class Resources
    {
        public static string ZendeskCmdListUsersDescription => "List Zendesk users";
        public static string ZendeskCmdListUsersDesc => "List the users of Zendesk ";
        public static string DescriptionJiraDataConnectorRolesFields => " with their roles and fields";
        public static string DescriptionJiraDataConnectorRolesFieldsOutput => ". The result has these columns:";
        public static string IDProperty => "ID";
        public static string DisplayNameProperty => "Display name";
        public static string EmailAddressProperty => "Email address";
        public static string PhoneNumberProperty => "Phone number";
        public static string ExternalIDProperty => "External ID";
        public static string RoleProperty => "Role";
        public static string IsActiveProperty => "Is active";
        public static string IsVerifiedProperty => "Is verified";
        public static string IsDeletedProperty => "Is deleted";
        public static string CreatedAtProperty => "Created at";
        public static string UpdatedAtProperty => "Updated at";
        public static string TagsProperty => "Tags";

        public static string DueDateProperty => "Due date";
        public static string AgentOptionalProperty => "Agent";
        public static string ZendeskCmdUpdateTicketDesc => "Update a Zendesk ticket";
        public static string ZendeskCmdUpdateTicketUpdate => "Update Zendesk ticket ";
        public static string UsingSharedDataConnector => " using the data connector ";
        public static string DescriptionZendeskCommandWithCommentAndInternalNote => " Add the comment '";
        public static string DescriptionZendeskCommandWithStatus => " Set the status to '";
        public static string DescriptionZendeskCommandWithPriority => " Set the priority to '";
        public static string DescriptionZendeskCommandWithDueDate => " Set the due date to ";
        public static string DescriptionZendeskCommandWithAssignee => " Assign the ticket to ";
    }
}
