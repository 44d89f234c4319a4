using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;
using Xunit;
using Table = Morph.CSContracts.Table;

namespace Morph.Tests.Contracts;

using DocumentGenerator = Morph.CSContracts.Documentation.DocumentGenerator;

// The documentation generator writes an HTML document of a project: one section per module of the run
// sequence, then one per table, each step described by its action (or by its validation errors).
public class DocumentationTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-doc-" + Guid.NewGuid().ToString("N"));

    public DocumentationTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private static (Project, Module, Table) ProjectWithTable(params ActionBase[] actions)
    {
        var proj = new Project();
        var module = proj.StartModule;
        var table = new Table("Orders");
        module.Groups[0].Tables.Add(table);
        foreach (var action in actions)
        {
            table.Actions.Add(action);
        }
        return (proj, module, table);
    }

    // The documentation step of the action, alone in a table of a new project.
    private static Step Documented(ActionBase action)
    {
        var (proj, _, _) = ProjectWithTable(action);
        var step = new Step(1, false, true);
        action.GenerateDocumentation(step, new Appendices(), new DataConnectorCollection(proj));
        return step;
    }

    private static FSharpList<Tuple<Module, Table[]>> RunSequence(Module module, Table table) =>
        ListModule.OfArray(new[] { Tuple.Create(module, new[] { table }) });

    [Fact]
    public void Writes_the_project_document_beside_the_project_file()
    {
        var rename = new RenameColumnsAction(new NamePairCollection(new[] { new NamePair("cust_no", "Customer") }));
        var (proj, module, table) = ProjectWithTable(new SandboxAction(), rename);
        proj.FilePath = Path.Combine(folder, "Sales.morph");

        string written = DocumentGenerator.GenerateHtml(proj, new DataConnectorCollection(proj), RunSequence(module, table));

        Assert.Equal(Path.Combine(folder, "Sales-Documentation.html"), written);
        string html = File.ReadAllText(written);
        Assert.Contains("<title>Sales</title>", html);
        Assert.Contains("Orders", html);
        Assert.Contains(module.Name, html);
        // The step is documented by the action itself: its rename table holds both names.
        Assert.Contains("cust_no", html);
        Assert.Contains("Customer", html);
        Assert.DoesNotContain("error-lines", html);
    }

    [Fact]
    public void The_project_document_carries_its_stylesheet_in_a_style_element()
    {
        var (proj, module, table) = ProjectWithTable(new SandboxAction());
        proj.FilePath = Path.Combine(folder, "Sales.morph");

        string html = File.ReadAllText(DocumentGenerator.GenerateHtml(proj, new DataConnectorCollection(proj), RunSequence(module, table)));

        int style = html.IndexOf("<style>");
        Assert.InRange(style, 0, html.IndexOf("</head>"));
        Assert.DoesNotContain("<css>", html);
    }

    // The project's own data connectors are documented in a section of their own (DataConnectorCollection.
    // GenerateDocumentation), each by its name, whether an action uses it or not.
    [Fact]
    public void The_project_data_connectors_are_documented()
    {
        var (proj, module, table) = ProjectWithTable();
        proj.DataConnectors.Add(new DuckDbDataConnector { Name = "Warehouse" });
        proj.FilePath = Path.Combine(folder, "Sales.morph");

        string html = File.ReadAllText(DocumentGenerator.GenerateHtml(proj, new DataConnectorCollection(), RunSequence(module, table)));

        Assert.Contains("Warehouse", html);
    }

    // A Microsoft Dataverse connector just added, its URL not yet given, is documented among the project's connectors.
    [Fact]
    public void A_dataverse_connector_without_its_url_is_documented()
    {
        var (proj, _, _) = ProjectWithTable();
        proj.DataConnectors.Add(new MicrosoftDataverseDataConnector { Name = "crm" });

        var section = proj.DataConnectors.GenerateDocumentation(proj);

        var subsection = Assert.Single(section.Items.OfType<Subsection>());
        Assert.StartsWith("crm", string.Concat(subsection.Description.Items.Select(i => i.Text)));
    }

    // The section of the project's own data connectors is titled by them alone.
    [Fact]
    public void The_project_data_connectors_section_is_titled_by_them()
    {
        var (proj, _, _) = ProjectWithTable();

        var section = proj.DataConnectors.GenerateDocumentation(proj);

        Assert.Equal("embedded data connectors", Assert.Single(section.Title.Items).Text.TrimEnd());
    }

    [Fact]
    public void An_invalid_step_is_documented_by_its_errors()
    {
        var (proj, module, table) = ProjectWithTable(new RenameColumnsAction(new NamePairCollection()));
        proj.FilePath = Path.Combine(folder, "Broken.morph");
        string output = Path.Combine(folder, "out.html");

        DocumentGenerator.GenerateHtml(proj, new DataConnectorCollection(proj), RunSequence(module, table), output);

        string html = File.ReadAllText(output);
        Assert.Contains("error-lines", html);
    }

    [Fact]
    public void A_project_never_saved_has_no_place_for_its_document()
    {
        var (proj, module, table) = ProjectWithTable();

        Assert.Throws<DocumentationException>(() =>
            DocumentGenerator.GenerateHtml(proj, new DataConnectorCollection(proj), RunSequence(module, table),
                Path.Combine(folder, "out.html")));
    }

    // A Google Analytics import names its date range by the dates' settings (here two parameters).
    [Fact]
    public void A_google_analytics_import_documents_its_date_range()
    {
        var action = new ImportGoogleAnalyticsAction
        {
            StartDate = new TypifiedDate("From", TypifiedDateType.Parameter),
            EndDate = new TypifiedDate("To", TypifiedDateType.Parameter),
        };

        var step = Documented(action);

        Assert.Contains("Dates from {From} to {To} are included.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A QlikView data import limited to its top rows counts them as rows, in a sentence of its own.
    [Fact]
    public void A_qlikview_import_documents_its_top_rows()
    {
        var action = new ImportQlikViewAction("sales.qvd") { UseTopRows = true };

        var step = Documented(action);

        Assert.Contains("file(s). The number of rows to read in from each file is 100 rows.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A search filter documents its search and, in a sentence of its own, whether the search is case-sensitive.
    [Fact]
    public void A_search_filter_documents_its_case_sensitivity_in_a_sentence_of_its_own()
    {
        var action = new SearchFilterAction { ColumnName = "Name" };
        action.SearchString.Value = "abc";
        var (proj, _, _) = ProjectWithTable(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Name", new UncompressedColumn(new[] { Cell.NewText("abc") })) }) };
        action.ValidateProperties();
        var step = new Step(1, false, true);

        action.GenerateDocumentation(step, new Appendices(), new DataConnectorCollection(proj));

        Assert.Equal("keep rows where [Name] contains abc. Search is not case-sensitive.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A JSON rename to a literal name shows the new name alone (a parameter's text stands for a parameter only).
    [Fact]
    public void A_json_rename_to_a_literal_name_is_described_with_that_name_alone()
    {
        var action = new ModifyJsonAction { ColumnName = "Json", CommandType = ModifyJsonCommandType.RenameNode };
        action.CommandRenameNode.JsonPath = "$.a";
        action.CommandRenameNode.NewName.Value = "b";
        ProjectWithTable(action);
        action.ValidateProperties();

        Assert.Equal("Rename a node: \"$.a\" to \"b\"", action.Description);
    }

    // An Excel import of chosen columns names the file they are read from after a single "from".
    [Fact]
    public void An_excel_import_of_chosen_columns_documents_where_they_come_from()
    {
        var action = new ImportExcelAction("sales.xlsx") { LoadAllColumns = false };
        action.ColumnNames.Add("Region");

        var step = Documented(action);

        Assert.StartsWith("Import 1 column from File", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A fixed-width import names its thousand separator once, in a sentence of its own.
    [Fact]
    public void A_fixed_width_import_documents_its_thousand_separator_once()
    {
        var action = new ImportFixedWidthTextAction();
        action.InputFileDefinition = new InputFileDefinition(action, "fixed.txt");

        var step = Documented(action);

        Assert.Contains(step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))),
            text => text.Contains("Decimal separator: dot. Thousand separator is default (comma). Numeric"));
    }

    // A hash step set to anonymize empty values too says so of the empty values.
    [Fact]
    public void A_hash_step_that_anonymizes_empty_values_documents_it_of_the_empty_values()
    {
        var action = new AnonymizeHashAction { NewColumnName = "Hash", AnonymizeEmptyValues = true };
        action.ColumnNames.Add("Name");

        var step = Documented(action);

        Assert.EndsWith("Empty values are also anonymized.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A remove-columns step says a missing column is no error only when it is set not to fail on one
    // (by default, FailIfColumnsNotFound, a missing column fails validation).
    [Fact]
    public void A_remove_columns_step_documents_missing_columns_as_no_error_only_when_set_not_to_fail()
    {
        var action = new KeepRemoveColumnsAction { Mode = KeepRemoveColumnsMode.Remove };
        action.ColumnNames.Add("Name");
        var (proj, _, _) = ProjectWithTable(action);
        var failing = new Step(1, false, true);
        action.GenerateDocumentation(failing, new Appendices(), new DataConnectorCollection(proj));
        action.FailIfColumnsNotFound = false;
        var lenient = new Step(1, false, true);
        action.GenerateDocumentation(lenient, new Appendices(), new DataConnectorCollection(proj));

        Assert.DoesNotContain(failing.Items.OfType<Morph.CSContracts.Documentation.Paragraph>(), p => string.Concat(p.Items.Select(i => i.Text)).Contains("no error"));
        Assert.Contains(lenient.Items.OfType<Morph.CSContracts.Documentation.Paragraph>(), p => string.Concat(p.Items.Select(i => i.Text)) == "It is no error if a specified column is not found.");
    }

    // A repeat-while documents its delay in seconds, the unit the runner waits in (1 to 99999 seconds).
    [Fact]
    public void A_repeat_while_documents_its_delay_in_seconds()
    {
        var action = new RepeatAction { RepeatType = RepeatType.RepeatWhile, UseDelay = true, Delay = new TypifiedNumber(30) };

        var step = Documented(action);

        Assert.Contains("Wait between calls for 30 second(s).", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // A Dataverse entity import limited to its top rows counts them in the plural of "row".
    [Fact]
    public void A_dataverse_entity_import_documents_its_top_rows()
    {
        var action = new ImportMicrosoftDataverseAction();
        action.ImportEntity.EntityName.Value = "accounts";
        action.ImportEntity.ImportOnlyTopRows = true;
        action.ImportEntity.TopRowsCount = new TypifiedNumber(10);

        var step = Documented(action);

        Assert.Contains("Only the top 10 rows.", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // A Dataverse entity import whose top rows come from a column names that column's first value as the count.
    [Fact]
    public void A_dataverse_entity_import_documents_top_rows_taken_from_a_column()
    {
        var action = new ImportMicrosoftDataverseAction();
        action.ImportEntity.EntityName.Value = "accounts";
        action.ImportEntity.ImportOnlyTopRows = true;
        action.ImportEntity.TopRowsCount = new TypifiedNumber("Count", TypifiedNumberType.FirstValue);

        var step = Documented(action);

        Assert.Contains("Only the top  row(s) given by the first value in [Count].", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // An Apache Parquet export names its file in quotes.
    [Fact]
    public void A_parquet_export_documents_its_file_in_quotes()
    {
        var action = new ExportApacheParquetAction { FileName = new TypifiedPath("out.parquet", TypifiedPathType.Path) };

        var step = Documented(action);

        Assert.Contains("Apache Parquet file \"out.parquet\".", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A Power BI report export lists its filters with the filtered column's name in the "name" column.
    [Fact]
    public void A_power_bi_report_export_documents_its_filter_names()
    {
        var action = new PowerBiCommandAction { CommandType = PowerBiCommandType.ExportToFile };
        action.CommandExportToFile.Filters.Add(new PowerBiFilter { Name = new TypifiedText("Region"), Value = new TypifiedTextNumberDate("North") });

        var step = Documented(action);

        var filters = step.Items.OfType<Morph.CSContracts.Documentation.Table>().Single();
        Assert.Contains("Region", string.Concat(filters.Rows[1].Items[0].Items.Select(i => i.Text)));
    }

    // A delete of database rows by keys lists each key pair with the database column under the database header
    // (a pair's first name is the input column, its second the database column).
    [Fact]
    public void A_delete_by_keys_documents_the_database_column_under_its_header()
    {
        var action = new DeleteDbRowsByKeysAction { MatchingColumns = { new NamePair("cust_no", "CUSTOMER_ID") } };

        var step = Documented(action);

        var keys = step.Items.OfType<Morph.CSContracts.Documentation.Table>().Single();
        Assert.Equal("[CUSTOMER_ID]", Assert.Single(keys.Rows[1].Items[0].Items).Text);
    }

    // A select of database rows by keys lists the database column of each key pair under "Database".
    [Fact]
    public void A_select_by_keys_documents_the_database_column_under_its_header()
    {
        var action = new SelectDbRowsAction { MatchingColumns = { new NamePair("cust_no", "CUSTOMER_ID") } };

        var step = Documented(action);

        var keys = step.Items.OfType<Morph.CSContracts.Documentation.Table>().Single();
        Assert.Equal("CUSTOMER_ID", Assert.Single(keys.Rows[1].Items[0].Items).Text);
    }

    // A ServiceNow update with explicit mapping lists each input column under "Input", beside the ServiceNow column.
    [Fact]
    public void A_service_now_update_documents_the_input_column_under_its_header()
    {
        var action = new ServiceNowCommandAction { CommandType = Morph.CSContracts.Actions.ServiceNowCommandType.Update };
        action.CommandUpdate.ColumnMappingMode = ExportDbColumnMappingMode.Explicit;
        action.CommandUpdate.FieldMappings.Add(new NamePair("cust_no", "u_customer"));

        var step = Documented(action);

        var mappings = step.Items.OfType<Morph.CSContracts.Documentation.Table>().Single();
        Assert.Equal("Input", Assert.Single(mappings.Rows[0].Items[1].Items).Text);
        Assert.Equal("cust_no", Assert.Single(mappings.Rows[1].Items[1].Items).Text);
    }

    // An SFTP download names the remote file it fetches (its paragraph is one of the step's items).
    [Fact]
    public void An_sftp_download_documents_its_remote_file()
    {
        var action = new FileTransferAction { CommandType = FileTransferCommandType.Download };
        action.CommandSftpDownload.RemoteFilePath.Value = "in/orders.csv";

        var step = Documented(action);

        Assert.Contains("in/orders.csv", string.Concat(step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().SelectMany(p => p.Items).Select(i => i.Text)));
    }

    // A SharePoint folder copy names the folder it copies to.
    [Fact]
    public void A_sharepoint_folder_copy_documents_its_destination()
    {
        var action = new SharePointCommandAction { CommandType = SharePointCommandType.CopyFolder };
        action.CommandCopyFolder.DestinationPath.Value = "Archive";

        var step = Documented(action);

        Assert.Contains(" to the folder Archive.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A SharePoint file upload names the folder it uploads into, as the folder copy names its destination.
    [Fact]
    public void A_sharepoint_file_upload_documents_its_remote_folder()
    {
        var action = new SharePointCommandAction { CommandType = SharePointCommandType.UploadFile };
        action.CommandUploadFile.RemoteFolderPath.Value = "Reports";

        var step = Documented(action);

        Assert.Contains(" to the folder Reports. ", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))).Single(t => t.Contains("Reports")));
    }

    // A Google Drive folder listing documents the folder-name column it gives after the listed folder.
    [Fact]
    public void A_google_drive_folder_listing_documents_its_folder_name_column()
    {
        var action = new GoogleDriveCommandAction { CommandType = GoogleDriveCommandType.ListFolders };
        action.SetDataConnectorReference("drive", true);

        var step = Documented(action);

        Assert.Equal("List the folders in the root folder of the Google Drive. The result includes the folder names with their full paths.", string.Concat(Assert.Single(step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>()).Items.Select(i => i.Text)));
    }

    // A Remove empty columns step documents which columns it removes.
    [Fact]
    public void A_remove_empty_columns_step_documents_the_columns_it_removes()
    {
        var action = new RemoveEmptyColumnsAction { Mode = RemoveEmptyColumnsMode.Constant };
        ProjectWithTable(action);
        var step = new Step(1, false, true);

        action.GenerateDocumentation(step, new Appendices(), null);

        Assert.Equal("Remove all columns where all values are the same.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // An Amazon S3 file upload names its bucket apart from the connector's name.
    [Fact]
    public void An_amazon_file_upload_documents_its_bucket_after_the_connector()
    {
        var action = new AmazonCommandAction { CommandType = AmazonCommandType.UploadFile };
        action.SetDataConnectorReference("s3", true);

        var step = Documented(action);

        Assert.EndsWith(" s3, the default bucket", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // An Amazon S3 folder upload with a file filter gives the filter's heading right before the filter, not in the
    // step's title.
    [Fact]
    public void An_amazon_folder_upload_documents_its_file_filter_under_its_heading()
    {
        var action = new AmazonCommandAction { CommandType = AmazonCommandType.UploadFolder };
        action.CommandUploadFolder.UseFileFilter = true;
        action.CommandUploadFolder.FileFilterCondition = "[size] > 10";

        var step = Documented(action);

        var heading = Assert.IsType<Morph.CSContracts.Documentation.Paragraph>(step.Items[^2]);
        Assert.Equal("Only files that meet this condition are uploaded:", Assert.Single(heading.Items).Text);
    }

    // A Zendesk ticket import names its connector as a Zendesk one.
    [Fact]
    public void A_zendesk_import_documents_its_connector_type()
    {
        var action = new ImportZendeskAction();

        var step = Documented(action);

        Assert.DoesNotContain("Jira", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A ServiceNow table import closes the sentence naming its connector before the fields sentence.
    [Fact]
    public void A_servicenow_table_import_ends_its_connector_sentence_before_the_fields()
    {
        var action = new ImportServiceNowAction();
        action.ImportTable.TableName.Value = "incident";
        action.DataConnectorDefinition.SetReference("sn", true);

        var step = Documented(action);

        Assert.EndsWith("data connector sn. All fields of the table are imported.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A Zendesk ticket update names its connector within the sentence, closed by one dot.
    [Fact]
    public void A_zendesk_ticket_update_documents_its_connector_in_one_sentence()
    {
        var action = new ZendeskCommandAction { CommandType = ZendeskCommandType.UpdateTicket };
        action.CommandUpdateTicket.TicketId.Value = "42";
        action.SetDataConnectorReference("zd", true);

        var step = Documented(action);

        Assert.Contains("Update Zendesk ticket 42 using the data connector 'zd'.",
            step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // An SFTP step names its connector as an SSH one (the connector the action takes).
    [Fact]
    public void An_sftp_step_documents_its_connector_type()
    {
        var action = new FileTransferAction { CommandType = FileTransferCommandType.Download };

        var step = Documented(action);

        Assert.Contains(Morph.CSContracts.Util.ContractsUtil.GetDataConnectorClass(typeof(SshDataConnector)).DataSourceType,
            string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // An incoming webhooks step names its connector as a webhook endpoint (the connector the action takes).
    [Fact]
    public void An_incoming_webhooks_step_documents_its_connector_type()
    {
        var action = new IncomingWebhooksAction();

        var step = Documented(action);

        Assert.Contains(Morph.CSContracts.Util.ContractsUtil.GetDataConnectorClass(typeof(WebhookEndpointDataConnector)).DataSourceType,
            string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A Power BI export names its table as given; the words for a first-value column are not put around it.
    [Fact]
    public void A_power_bi_export_documents_its_table_name_as_given()
    {
        var action = new ExportPowerBiAction { TableName = new TypifiedText("Sales") };

        var step = Documented(action);

        Assert.Contains("Export into table Sales.", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // A Power BI export with its table name in a parameter names the parameter; the text for a name not set stays out.
    [Fact]
    public void A_power_bi_export_documents_its_table_parameter_alone()
    {
        var action = new ExportPowerBiAction { TableName = new TypifiedText("tTable", TypifiedTextType.Parameter) };

        var step = Documented(action);

        Assert.Contains("Export into table {tTable}.", step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().Select(p => string.Concat(p.Items.Select(i => i.Text))));
    }

    // A shared memory key list names its key prefix as given, not between two copies of another argument.
    [Fact]
    public void A_shared_memory_key_list_documents_its_prefix_as_given()
    {
        var action = new SharedMemoryAction { CommandType = SharedMemoryCommandType.List };
        action.CommandList.KeyPrefix = new TypifiedText("ord");

        var step = Documented(action);

        Assert.Equal("Retrieve list of keys beginning with ord.", string.Concat(step.Description.Items.Select(i => i.Text)));
    }

    // A condition tree names a greater-than and a less-than condition (neither inclusive) by their own words.
    [Fact]
    public void A_condition_tree_documents_greater_and_less_than_conditions_as_built()
    {
        var amount = new ConditionColumn("Amount", "Amount", DbColumnType.Number, false, null);
        var group = new ConditionGroup(ConditionGroupType.Or);
        group.AddToken(new ConditionToken(amount, new ConditionGreater { Value = new ConditionValue("5", ConditionValueType.Value, ConditionValueDataType.Number) }));
        group.AddToken(new ConditionToken(amount, new ConditionLess { Value = new ConditionValue("1", ConditionValueType.Value, ConditionValueDataType.Number) }));

        Assert.Equal("Amount IS GREATER THAN 5 OR Amount IS LESS THAN 1", new ConditionTree { Root = group }.GenerateDocumentation());
    }

    // A group of conditions on columns alone names its columns in closed parentheses.
    [Fact]
    public void A_condition_group_of_columns_names_them_in_parentheses()
    {
        var group = new ConditionGroup(ConditionGroupType.And);
        group.AddToken(new ConditionColumn("Region", "Region", DbColumnType.Text, false, null));
        group.AddToken(new ConditionColumn("Amount", "Amount", DbColumnType.Number, false, null));

        Assert.Equal("Group of AND (Region, Amount)", group.DisplayName);
    }

    // An IN condition on a parameter names the parameter in closed quotes beside its column.
    [Fact]
    public void An_in_parameter_condition_names_its_parameter_in_quotes()
    {
        var token = new ConditionToken(new ConditionColumn("Region", "Region", DbColumnType.Text, false, null),
            new ConditionIn { ListType = ConditionListType.Parameter, ParameterName = "Regions" });

        Assert.Equal("Region IN parameter 'Regions'", token.DisplayName);
    }

    // A value content verification lists the content type it checks under its heading.
    [Fact]
    public void A_value_content_verification_documents_its_content_type()
    {
        var action = new VerifyAction { Mode = VerificationMode.VerifyValueContent };
        action.ValueContentVerification.ContentType.Value = VerificationContentType.Json;
        var (proj, _, table) = ProjectWithTable(action);
        action.OtherTable = table;
        var step = new Step(1, false, true);

        action.GenerateDocumentation(step, new Appendices(), new DataConnectorCollection(proj));

        var list = step.Items.OfType<Morph.CSContracts.Documentation.List>().Single();
        Assert.Equal("the value is a json", string.Concat(Assert.Single(list.Items).Items.Select(i => i.Text)));
    }

    // A text values verification counts the words of its word limit once ("3 words").
    [Fact]
    public void A_text_values_verification_documents_its_word_count()
    {
        var action = new VerifyAction { Mode = VerificationMode.VerifyTextValues };
        action.TextValuesVerification.WordsMin.IsUsed = true;
        action.TextValuesVerification.WordsMin.Value = new TypifiedNumber("3");
        var (proj, _, table) = ProjectWithTable(action);
        action.OtherTable = table;
        var step = new Step(1, false, true);

        action.GenerateDocumentation(step, new Appendices(), new DataConnectorCollection(proj));

        var list = step.Items.OfType<Morph.CSContracts.Documentation.List>().Single();
        Assert.Equal("the value has at least 3 words", string.Concat(Assert.Single(list.Items).Items.Select(i => i.Text)));
    }

    // A web connector that sends no User-Agent and no "Expect: 100-continue" header documents both as not sent.
    [Fact]
    public void A_web_connector_documents_the_headers_it_does_not_send_as_not_sent()
    {
        var connector = new WebLocationDataConnector { Name = "Api", BaseUrl = "https://127.0.0.1/", DontSendUserAgent = true, DontSendHeaderExpect100Continue = true };
        var subsection = new Subsection(1);

        connector.GenerateDocumentation(subsection);

        var rows = subsection.Items.OfType<Morph.CSContracts.Documentation.Table>().First().Rows
            .ToDictionary(r => string.Concat(r.Items[0].Items.Select(i => i.Text)), r => string.Concat(r.Items[1].Items.Select(i => i.Text)));
        Assert.Equal("No", rows["Send User Agent"]);
        Assert.Equal("No", rows["Send Header Expect 100 Continue"]);
    }

    // The documentation dialog's "No appendices" stores an appendix threshold of 0: a step's long text
    // (here a PowerShell action's commands) then stays in the step, and no appendix is made.
    [Fact]
    public void A_threshold_of_zero_keeps_long_texts_in_the_step()
    {
        var action = new PowerShellAction { Commands = "Get-Date\nGet-Location" };
        var (proj, _, _) = ProjectWithTable(action);
        proj.DocumentationAppendixThreshold = 0;
        var appendices = new Appendices();

        action.GenerateDocumentation(new Step(1, false, true), appendices, new DataConnectorCollection(proj));

        Assert.Empty(appendices.Items);
    }

    // A split with no thousand separator (ThousandSeparator.None) names it "none", not by the character the parser uses.
    [Fact]
    public void A_split_without_thousand_separator_documents_it_as_none()
    {
        var action = new SplitDelimitedTextAction { ThousandSeparator = ThousandSeparator.None };

        var step = Documented(action);

        string text = string.Concat(step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().SelectMany(p => p.Items).Select(i => i.Text));
        Assert.Contains("Thousand separator is none", text);
    }

    // A Parse XML step names its thousand separator once: "...Decimal separator: dot; thousand separator is default (comma)."
    [Fact]
    public void A_parse_xml_step_names_its_thousand_separator_once()
    {
        var action = new ParseXmlAction { ColumnName = "Xml" };

        var step = Documented(action);

        string text = string.Concat(step.Items.OfType<Morph.CSContracts.Documentation.Paragraph>().SelectMany(p => p.Items).Select(i => i.Text));
        Assert.Contains("; thousand separator is default (comma).", text);
    }
}
