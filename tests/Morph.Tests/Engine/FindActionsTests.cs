using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FindActions;
using Morph.DataServices;
using Morph.Engine;
using Xunit;

namespace Morph.Tests.Engine;

// The desktop's find of actions (ModelServices.FindActions, as the find window asks it): the actions that use a column.
public class FindActionsTests
{
    [Fact]
    public void The_actions_that_use_a_column_include_a_filter_whose_condition_reads_it()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(new SandboxAction());
        var filter = new ExpressionFilterAction("[Amount] > 5");
        table.Actions.Add(filter);
        table.Actions.Add(new ExpressionFilterAction("[Region] = \"North\""));

        var found = ModelServices.FindActions(new Model(project.StartModule),
            new ActionSearchConditionCollection { new ActionSearchConditionCreatesUsesColumn("Amount") });

        Assert.Same(filter, Assert.Single(found));
    }

    static ActionBase[] UsingColumn(ActionBase action, string column) =>
        Find(action, new ActionSearchConditionCreatesUsesColumn(column));

    static ActionBase[] UsingParameter(ActionBase action, string parameter) =>
        Find(action, new ActionSearchConditionUsesParameter { ParameterName = parameter });

    static ActionBase[] Find(ActionBase action, ActionSearchConditionBase condition)
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        return ModelServices.FindActions(new Model(project.StartModule), new ActionSearchConditionCollection { condition });
    }

    [Fact]
    public void An_http_response_is_found_by_the_column_its_body_comes_from()
    {
        var action = new ConstructHttpResponseAction();
        var success = (HttpResponseSuccess)action.Response;
        success.HasBody = true;
        success.ColumnName = "Payload";

        Assert.Same(action, Assert.Single(UsingColumn(action, "Payload")));
    }

    [Fact]
    public void A_tableau_view_download_is_found_by_the_column_its_file_name_comes_from()
    {
        var action = new TableauCommandAction { CommandType = TableauCommandType.DownloadWorkbookView };
        action.CommandDownloadWorkbookView.FileName = new TypifiedPath("Path", TypifiedPathType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Path")));
    }

    [Fact]
    public void A_json_import_is_found_by_the_parameter_its_file_name_comes_from()
    {
        var action = new ImportJsonAction();
        action.InputFileDefinition.FileName = new TypifiedPath("Source", TypifiedPathType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Source")));
    }

    [Fact]
    public void A_zendesk_ticket_delete_is_found_by_the_column_its_ticket_id_comes_from()
    {
        var action = new ZendeskCommandAction { CommandType = ZendeskCommandType.DeleteTicket };
        action.CommandDeleteTicket.TicketId = new TypifiedText("Ticket", TypifiedTextType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Ticket")));
    }

    [Fact]
    public void A_sharepoint_list_command_is_found_by_the_parameter_its_list_title_comes_from()
    {
        var action = new SharePointListCommandAction();
        action.ListTitle = new TypifiedText("List", TypifiedTextType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "List")));
    }

    [Fact]
    public void A_salesforce_import_is_found_by_the_column_its_object_count_comes_from()
    {
        var action = new ImportSalesforceAction();
        action.Query.UseFirstObjects = true;
        action.Query.FirstObjects = new TypifiedNumber("Count", TypifiedNumberType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Count")));
    }

    [Fact]
    public void A_web_request_iteration_is_found_by_the_column_its_response_folder_comes_from()
    {
        var action = new IterateWebRequestAction { ResponseMode = WebResponseMode.SaveToFile };
        action.ResponseFolderPath = new TypifiedPath("Folder", TypifiedPathType.FirstValue, true);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Folder")));
    }

    [Fact]
    public void A_onedrive_files_download_is_found_by_the_column_its_local_folder_comes_from()
    {
        var action = new OneDriveCommandAction { CommandType = OneDriveCommandType.DownloadFiles };
        action.CommandDownloadFiles.LocalFolderPath = new TypifiedPath("Folder", TypifiedPathType.FirstValue, true);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Folder")));
    }

    // A database table creation of advanced data types names its columns in AdvancedColumns; its simple columns are unused.
    [Fact]
    public void A_table_creation_of_advanced_types_is_found_by_its_advanced_columns_only()
    {
        var action = new SqlCommandAction { CommandType = SqlCommandType.Create };
        action.CommandCreate.DataTypesMode = CreateTableDataTypesMode.Advanced;
        action.CommandCreate.AdvancedColumns.Add(new AdvancedColumn("Amount", "decimal(10,2)"));
        action.CommandCreate.SimpleColumns.Add(new ExportColumn("Stale", ColumnType.Text));

        Assert.Same(action, Assert.Single(UsingColumn(action, "Amount")));
        Assert.Empty(UsingColumn(action, "Stale"));
    }

    [Fact]
    public void A_sliding_aggregation_is_found_by_the_column_its_window_size_comes_from()
    {
        var action = new SlidingAggregationAction();
        action.WindowSize = new TypifiedNumber("Window", TypifiedNumberType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Window")));
    }

    [Fact]
    public void An_email_mark_as_read_is_found_by_the_column_of_its_message_ids()
    {
        var action = new EmailCommandAction { CommandType = EmailCommandType.MarkAsRead };
        action.CommandMarkAsRead.MessageIdsColumnName = "Ids";

        Assert.Same(action, Assert.Single(UsingColumn(action, "Ids")));
    }

    [Fact]
    public void An_email_move_to_folder_is_found_by_the_column_of_its_message_ids()
    {
        var action = new EmailCommandAction { CommandType = EmailCommandType.MoveToFolder };
        action.CommandMoveToFolder.MessageIdsColumnName = "Ids";

        Assert.Same(action, Assert.Single(UsingColumn(action, "Ids")));
    }

    [Fact]
    public void A_file_transfer_is_found_by_the_column_its_remote_path_comes_from()
    {
        var action = new FileTransferAction();
        action.CommandSftpDownload.RemoteFilePath = new TypifiedText("Remote", TypifiedTextType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Remote")));
    }

    [Fact]
    public void A_power_bi_dataset_refresh_is_found_by_the_column_its_dataset_name_comes_from()
    {
        var action = new PowerBiCommandAction { CommandType = PowerBiCommandType.RefreshDataset };
        action.CommandRefreshDataset.DatasetName = new TypifiedText("Dataset", TypifiedTextType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Dataset")));
    }

    [Fact]
    public void A_catalog_field_update_is_found_by_the_column_of_its_field_names()
    {
        var action = new CatalogCommandAction { CommandType = CatalogCommandActionType.AddOrUpdateFields };
        action.CommandAddOrUpdateFields.FieldNameColumnName = "Field";

        Assert.Same(action, Assert.Single(UsingColumn(action, "Field")));
    }

    [Fact]
    public void A_column_name_change_is_found_by_the_parameter_its_prefix_comes_from()
    {
        var action = new ModifyColumnNamesAction { AddPrefix = true };
        action.Prefix = new TypifiedText("Prefix", TypifiedTextType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Prefix")));
    }

    [Fact]
    public void An_email_command_is_found_by_the_parameter_its_connector_comes_from()
    {
        var action = new EmailCommandAction();
        action.DataConnectorDefinition = new DataConnectorDefinition("Mailbox", false, DataConnectorDefinitionType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Mailbox")));
    }

    [Fact]
    public void A_file_transfer_is_found_by_the_parameter_its_connector_comes_from()
    {
        var action = new FileTransferAction();
        action.DataConnectorDefinition = new DataConnectorDefinition("Host", false, DataConnectorDefinitionType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Host")));
    }

    [Fact]
    public void A_server_command_is_found_by_the_parameter_its_connector_comes_from()
    {
        var action = new MorphServerCommandAction();
        action.DataConnectorDefinition = new DataConnectorDefinition("Server", false, DataConnectorDefinitionType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Server")));
    }

    [Fact]
    public void An_ssh_command_is_found_by_the_parameter_its_connector_comes_from()
    {
        var action = new SshCommandAction();
        action.DataConnectorDefinition = new DataConnectorDefinition("Shell", false, DataConnectorDefinitionType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Shell")));
    }

    [Fact]
    public void A_program_iteration_is_found_by_the_column_its_arguments_formula_reads()
    {
        var action = new IterateProgramAction { Arguments = "\"-f \" & [File]" };

        Assert.Same(action, Assert.Single(UsingColumn(action, "File")));
    }

    // A calculated SSH command (a formula) reads a column: its column, not its parameters, is the one it uses.
    [Fact]
    public void An_ssh_command_is_found_by_the_column_its_calculated_commands_read()
    {
        var action = new SshCommandAction { UseCalculatedCommands = true, Commands = "\"ls \" & [Folder] & {Options}" };

        Assert.Same(action, Assert.Single(UsingColumn(action, "Folder")));
        Assert.Empty(UsingColumn(action, "Options"));
    }

    [Fact]
    public void A_program_run_is_found_by_the_column_its_calculated_arguments_read()
    {
        var action = new RunProgramAction { UseCalculatedArguments = true, Arguments = "\"-f \" & [File] & {Options}" };

        Assert.Same(action, Assert.Single(UsingColumn(action, "File")));
        Assert.Empty(UsingColumn(action, "Options"));
    }

    // A parameter named in braces in a text template ({name}, ParameterTextTemplate), as a generated text holds it.
    [Fact]
    public void A_generated_text_is_found_by_a_parameter_its_template_names_in_braces()
    {
        var action = new GenerateTextAction { TextTemplate = "Dear {Customer},\nyour order {Order} is sent." };

        Assert.Same(action, Assert.Single(UsingParameter(action, "Order")));
        Assert.Empty(UsingParameter(action, "Ord"));
    }

    // A Rule step's rule condition (its If, a formula the engine parses) reads a column and a parameter.
    [Fact]
    public void A_rule_action_is_found_by_the_column_and_parameter_its_rule_condition_reads()
    {
        var action = new RuleAction();
        action.Rules = new RuleCollection(new[] { new Rule { If = "[Amount] > {Limit}" } });

        Assert.Same(action, Assert.Single(UsingColumn(action, "Amount")));
        Assert.Same(action, Assert.Single(UsingParameter(action, "Limit")));
    }

    // An Azure Blob Storage step's container (when the default container is off) can come from a parameter.
    [Fact]
    public void An_azure_blob_listing_is_found_by_the_parameter_its_container_comes_from()
    {
        var action = new AzureBlobStorageCommandAction();
        action.CommandListFiles.UseDefaultContainer = false;
        action.CommandListFiles.Container = new TypifiedText("Box", TypifiedTextType.Parameter);

        Assert.Same(action, Assert.Single(UsingParameter(action, "Box")));
    }

    [Fact]
    public void An_azure_blob_download_of_files_is_found_by_the_column_its_local_folder_comes_from()
    {
        var action = new AzureBlobStorageCommandAction { CommandType = AzureBlobStorageCommandType.DownloadFiles };
        action.CommandDownloadFiles.FileListColumnName = "Files";
        action.CommandDownloadFiles.LocalFolderPath = new TypifiedPath("Target", TypifiedPathType.FirstValue);

        Assert.Same(action, Assert.Single(UsingColumn(action, "Target")));
    }

    // A webhook receive with metadata makes the MessageId, PushDateTime, HttpMethod and Path columns; headers make
    // columns named after the headers, not a RequestBody column.
    [Fact]
    public void A_webhook_receive_is_found_by_the_metadata_columns_it_creates()
    {
        var action = new IncomingWebhooksAction();
        action.CommandReceive.Metadata = true;
        action.CommandReceive.Headers = true;

        Assert.Same(action, Assert.Single(UsingColumn(action, "MessageId")));
        Assert.Empty(UsingColumn(action, "RequestBody"));
    }
}
