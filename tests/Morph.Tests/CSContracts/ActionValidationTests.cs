using System.IO;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// The model check an action passes before a run (ValidateProperties, as the desktop's action container and the
// engine call it), on an action placed in a one-table project.
public class ActionValidationTests
{
    private static T Place<T>(T action) where T : ActionBase
    {
        var table = new Table("T");
        new Project().StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new Field[0]) };
        return action;
    }

    [Fact]
    public void Iterate_web_request_saving_responses_to_files_needs_the_folder()
    {
        var action = Place(new IterateWebRequestAction { ResponseMode = WebResponseMode.SaveToFile });
        action.SetDataConnectorReference("web", true);

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.Equal("Response folder path", Assert.IsType<MissingPropertyValueError>(error).PropertyName);
    }

    [Fact]
    public void Iterate_web_request_reading_its_path_from_a_column_needs_that_column_in_the_input()
    {
        var action = Place(new IterateWebRequestAction());
        action.WebLocationDefinition.Type = WebLocationType.BaseUrl;
        action.WebLocationDefinition.BaseUrl = new TypifiedText("http://localhost/api", TypifiedTextType.Text);
        action.Path = new TypifiedText("Name", TypifiedTextType.Column);

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.Equal("Name", Assert.IsType<MissingColumnError>(error).ColumnName);
    }

    [Fact]
    public void Sliding_aggregation_refuses_a_window_size_that_is_not_whole()
    {
        var action = Place(new SlidingAggregationAction { NewColumnName = "S", TargetColumnName = "N", WindowSize = new TypifiedNumber("2.5") });
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.Equal("The window size", Assert.IsType<InvalidPropertyValueError>(error).PropertyName);
    }

    [Fact]
    public void Sharepoint_list_files_names_its_folder_setting_when_the_folder_parameter_is_missing()
    {
        var action = Place(new SharePointCommandAction { CommandType = SharePointCommandType.ListFiles });
        action.CommandListFiles.RemoteFolderPath = new TypifiedText("Folder", TypifiedTextType.Parameter);

        var error = Assert.Single(action.ValidateProperties().Value.OfType<MissingParameterError>());

        Assert.Equal("RemoteFolderPath", error.PropertyName);
    }

    // A OneDrive folder download whose remote folder path is left empty downloads the root folder.
    [Fact]
    public void Onedrive_folder_download_without_a_remote_folder_takes_the_root()
    {
        var action = Place(new OneDriveCommandAction { CommandType = OneDriveCommandType.DownloadFolder });
        action.DataConnectorDefinition = new DataConnectorDefinition("Drive", true, DataConnectorDefinitionType.List);
        action.CommandDownloadFolder.LocalFolderPath = new TypifiedPath("out", true);

        Assert.Null(action.ValidateProperties());
    }

    // A Salesforce update of explicit mappings checks that the input has the columns they map.
    [Fact]
    public void Salesforce_update_of_explicit_mappings_needs_the_mapped_column_in_the_input()
    {
        var action = Place(new SalesforceCommandAction { CommandType = SalesforceCommandType.Update });
        action.CommandUpdate.RecordIdsColumnName = "Id";
        action.CommandUpdate.ColumnMappingMode = ExportDbColumnMappingMode.Explicit;
        action.CommandUpdate.ColumnMappings.Add(new NamePair("Amount", "Amount__c"));
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewText("a") })) }) };

        Assert.Equal("Amount", Assert.Single(action.ValidateProperties().Value.OfType<MissingColumnError>()).ColumnName);
    }

    [Fact]
    public void Issue_update_without_a_subject_reports_the_missing_subject_once()
    {
        var action = Place(new IssueCommandAction { CommandType = IssueCommandType.UpdateIssue });

        var errors = action.ValidateProperties().Value;

        Assert.Single(errors, e => e is MissingPropertyValueError m && m.PropertyName == "Subject");
    }

    // A Verify action cloned in the workbench (Clone the selected action) looks the column its condition names up in
    // its own input, not in the input of the action it was cloned from.
    [Fact]
    public void A_cloned_verify_action_finds_its_condition_column_in_its_own_input()
    {
        var (table, other, tables) = (new Table("T"), new Table("O"), new Project().StartModule.Groups[0].Tables);
        tables.Add(other);
        tables.Add(table);
        var action = new VerifyAction();
        table.Actions.Add(action);
        action.OtherTable = other;
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new Field[0]) };
        action.GeneralVerification.ValuesFromColumn.IsUsed = true;
        action.GeneralVerification.ValuesFromColumn.ColumnName = "Name";
        var clone = (VerifyAction)action.Clone();
        table.Actions.Add(clone);
        clone.OtherTable = other;
        clone.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Name", new UncompressedColumn(new[] { Cell.NewText("a") })) }) };

        Assert.Null(clone.ValidateProperties());
    }

    // A Verify action cloned (the workbench's Clone, the module copy a call runs) reports an empty table in the
    // words the original reports it in (the run's VerificationDescription of the table-not-empty rule).
    [Fact]
    public void A_cloned_verify_action_describes_its_table_not_empty_rule_as_the_original()
    {
        var action = new VerifyAction();
        action.GeneralVerification.TableNotEmpty.IsUsed = true;
        var clone = (VerifyAction)action.Clone();

        Assert.Equal(VerificationHelpers.VerificationDescription(action.GeneralVerification.TableNotEmpty, null, null).Value.Item2,
            VerificationHelpers.VerificationDescription(clone.GeneralVerification.TableNotEmpty, null, null).Value.Item2);
    }

    // An HTTP response action cloned in the workbench looks the column its redirect URL is taken from up in its own
    // input, not in the input of the action it was cloned from.
    [Fact]
    public void A_cloned_http_response_finds_its_column_in_its_own_input()
    {
        var action = Place(new ConstructHttpResponseAction { ResponseType = HttpResponseType.Redirect });
        action.ResponseRedirect.RedirectUrl.Value = "Url";
        action.ResponseRedirect.RedirectUrl.Type = TypifiedTextType.Column;
        var clone = Place((ConstructHttpResponseAction)action.Clone());
        clone.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Url", new UncompressedColumn(new[] { Cell.NewText("a") })) }) };

        Assert.Null(clone.ValidateProperties());
    }

    // A Rule action of three rules that each set a value is described (the step's Description, as the workbench
    // and the documentation show it) without telling that its third rule updates nothing.
    [Fact]
    public void A_rule_action_whose_rules_all_set_a_value_is_not_described_as_updating_nothing()
    {
        var action = Place(new RuleAction());
        action.AddReplaceColumn.ColumnName = "C";
        action.Rules = new RuleCollection(new[] { "1", "2", "3" }.Select(v => new Rule { If = "[N] > " + v, Then = new TypifiedExpression(TypifiedExpressionType.Constant) { Value = v } }));
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };
        Assert.Null(action.ValidateProperties());

        Assert.DoesNotContain("updates nothing", action.Description);
    }

    // A Trim table action keeping as many top rows as the first value of a column is described with that column's first value.
    [Fact]
    public void A_trim_by_the_first_value_of_a_column_is_described_with_that_first_value()
    {
        var action = Place(new TrimTableAction { RowCount = new TypifiedNumber("Count", TypifiedNumberType.FirstValue) });
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Count", new UncompressedColumn(new[] { Cell.NewNumber(2m) })) }) };
        Assert.Null(action.ValidateProperties());

        Assert.Equal("Keep top  row(s) given by the first value in [Count]", action.Description);
    }

    // A database query whose condition compares with the first value of an input column: on an input of no rows the
    // check reports the value as invalid (ConditionValue.Validate: the value is taken from row 0), it does not throw.
    [Fact]
    public void A_query_condition_on_the_first_value_of_an_input_of_no_rows_is_reported_invalid()
    {
        var model = new SqlQueryModel { TableName = new TypifiedText("people") };
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("id", DbColumnType.Number, false),
            new ConditionEquals { Value = new ConditionValue("Id", ConditionValueType.FirstValue, ConditionValueDataType.Number) });
        var action = Place(new ImportSqlAction(new Query(model)));
        action.SetDataConnectorReference("conn", true);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new Cell[0])) }) };

        Assert.IsType<InvalidPropertyValueError>(Assert.Single(action.ValidateProperties().Value));
    }

    // A Halt action on a row condition is described with the condition after "Halt when".
    [Fact]
    public void A_halt_on_a_row_condition_is_described_with_its_condition()
    {
        var action = Place(new HaltAction { ErrorMessageType = HaltWarnMessageType.Expression, ErrorExpression = "\"stop\"" });
        action.ExecutionCondition = new ExecutionCondition(ExecutionConditionType.ConditionAllRows) { Condition = "2 > 1" };
        Assert.Null(action.ValidateProperties());

        Assert.Equal("Halt when 2 > 1 is true for all rows", action.Description);
    }

    // A calendar of a count of days from today is described with that count of days.
    [Fact]
    public void A_calendar_of_days_from_today_is_described_with_its_count_of_days()
    {
        var action = Place(new CalendarAction());
        action.FromDate.Type = CalendarDateType.Today;
        action.ToDate.Type = CalendarDateType.Days;
        action.ToDate.Days = new TypifiedNumber(2);
        action.Columns.Add(CalendarColumn.Year);
        Assert.Null(action.ValidateProperties());

        Assert.Equal("generating calendar 2 days starting from today", action.Description);
    }

    // A Salesforce export with explicit column mappings checks them: a mapped dataset column missing from the input is
    // reported.
    [Fact]
    public void Salesforce_export_with_explicit_mappings_needs_their_columns_in_the_input()
    {
        var action = Place(new ExportSalesforceAction { ColumnMappingMode = ExportDbColumnMappingMode.Explicit, ObjectName = new TypifiedText("Account", TypifiedTextType.Text) });
        action.SetDataConnectorReference("sf", true);
        action.ColumnMappings.Add(new NamePair("Name", "Name"));

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.Equal("Name", Assert.IsType<MissingColumnError>(error).ColumnName);
    }

    // The list's column is looked for only once the list table has been computed: before that the step is not
    // reported as missing it.
    [Fact]
    public void Reorder_with_a_list_table_not_yet_computed_does_not_report_its_column_missing()
    {
        var action = Place(new ReorderColumnsWithListAction { ColumnName = "Order" });
        var list = new Table("List");
        action.Module.Groups[0].Tables.Add(list);
        action.SecondTable = list;

        Assert.Null(action.ValidateProperties());
    }

    // Peek takes row numbers from 1 (the engine stops on row 0 with "Invalid row number"), so row 0 is reported
    // before the run.
    [Fact]
    public void A_peek_at_row_zero_is_reported_invalid()
    {
        var action = Place(new PeekAction { ColumnName2 = "Label", RowNumber = new TypifiedNumber(0) });
        var other = new Table("Other");
        action.Module.Groups[0].Tables.Add(other);
        action.Table2 = other;

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.IsType<InvalidPropertyValueError>(error);
    }

    // A 10-10 data export to a table path with an empty name in it is reported before the run, in the words the export
    // driver stops the run with (TenTenDataExportDriver.ValidateTablePath).
    [Fact]
    public void A_ten_ten_data_export_to_a_path_with_an_empty_name_is_reported()
    {
        var action = Place(new ExportTenTenDataAction());
        action.SetDataConnectorReference("c", true);
        action.TableDefinition.TablePath = new TypifiedText("a..b");
        action.TableDefinition.Columns.Add(new TenTenDataColumn("N", TenTenDataColumnType.Integer, new TenTenDataFormat()));
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };

        Assert.Equal(ValidationUtil.ValidateTenTenDataTablePath("a..b"), Assert.Single(action.ValidateProperties().Value).Message);
    }

    // An Amazon S3 create-folder step with no folder name would only aim at its parent folder (the runner joins the
    // two), so the name is required, as in the other create-folder commands.
    [Fact]
    public void Amazon_create_folder_without_a_folder_name_is_reported()
    {
        var action = Place(new AmazonCommandAction { CommandType = AmazonCommandType.CreateFolder });
        action.SetDataConnectorReference("s3", true);
        action.CommandCreateFolder.ParentFolderPath = new TypifiedText("reports", TypifiedTextType.Text);

        var error = Assert.Single(action.ValidateProperties().Value);

        Assert.Equal("folder name", Assert.IsType<MissingPropertyValueError>(error).PropertyName);
    }
}
