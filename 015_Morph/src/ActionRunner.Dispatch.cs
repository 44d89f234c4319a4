// The dispatch from action type to the runner function of that type (ActionRunWithContext.Invoke).
// Each action kind goes to the function of 015 that takes it (with the evaluation context) and
// gives its result; a task is awaited and every result goes through RunActionWithContext. Where
// two copies of a runner stand in 015, the one in the build, else the one outside
// Morph/Engine/, is called. An action kind with no runner here ends in ThrowUnsupported; the arms
// whose runner is not in the build yet are listed at the end of the file.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ActionRunner
{
    internal sealed partial class ActionRunWithContext
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
        // Module calls go through ValidateModelAsync, which refuses a module that calls itself;
        // loops run their module through RunModelAsync.
        if (Action is global::Morph.CSContracts.Actions.CallAction callAction)
        {
            return AwaitResult(global::CallActionHelpers.RunCallAsTask(new ExecuteModelTask(RunContext), Context, callAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CallWithAnotherTableAction callWithTableAction)
        {
            return AwaitResult(global::CallActionHelpers.RunCallWithTableAsTask(new CheckModelTask(RunContext), Context, callWithTableAction));
        }
        // A breakpoint is handed to the session and passes its input through.
        if (Action is global::Morph.CSContracts.Actions.BreakpointAction breakpointAction)
        {
            new BreakpointNotifier(RunContext).Invoke(breakpointAction);
            return Finish(global::ActionResults.CreateFromAction(breakpointAction));
        }
        // A synchronize step waits until its other table (its second input) is calculated, and passes its input through.
        if (Action is global::Morph.CSContracts.Actions.SynchronizeAction synchronizeAction)
        {
            return Finish(global::ActionResults.CreateFromAction(synchronizeAction));
        }
        // A sandbox gives the dataset it holds, its columns copied into the step.
        if (Action is global::Morph.CSContracts.Actions.SandboxAction sandboxAction)
        {
            return Finish(FieldsResult(global::FieldCopier.CopyFields(Context, sandboxAction)));
        }
        // These three keep the fields they already hold unless there is something to compute
        // (RunSession2.GetFieldsOr).
        if (Action is global::Morph.CSContracts.Actions.TrimTableAction trimTableAction)
        {
            return Finish(FieldsResult(RunContext.GetFieldsOr(new TrimTableFunc(RunContext.Model), trimTableAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.KeepRemoveMatchingAction keepRemoveAction)
        {
            return Finish(FieldsResult(RunContext.GetFieldsOr(new KeepRemoveFieldsFunc(Context), keepRemoveAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FillRightAction fillRightAction)
        {
            return Finish(FieldsResult(RunContext.GetFieldsOr(new FillRightFieldsFunc(Context), fillRightAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.GenerateDocumentationAction documentationAction)
        {
            return Finish(FieldsResult(global::DocumentationActions.GenerateDocumentation(Context, documentationAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.AmazonCommandAction amazonCommandAction)
        {
            return Finish(FieldsResult(global::ActionCommandDispatcher.RunAmazonCommand(Context, amazonCommandAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.GoogleDriveCommandAction googleDriveCommandAction)
        {
            return Finish(FieldsResult(global::ActionCommandDispatcher.RunGoogleDriveCommand(Context, googleDriveCommandAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.AzureBlobStorageCommandAction azureBlobStorageCommandAction)
        {
            return AwaitResult(global::AzureBlobStorageActions.ExecuteCommandAsync(Context, azureBlobStorageCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportTableauAction exportTableauAction)
        {
            return AwaitResult(global::ExportActions.ExportTableauAsync(Context, exportTableauAction));
        }
        if (Action is global::Morph.CSContracts.Actions.AggregateAction aggregateAction)
        {
            return Finish(global::Morph.Engine.Aggregate.RunAggregate(Context, aggregateAction));
        }
        // The rows runner reads the rows settings only; the columns mode has a runner of its own.
        if (Action is global::Morph.CSContracts.Actions.ConcatenateTextAction concatenateTextAction && concatenateTextAction.Mode == global::Morph.CSContracts.ConcatenateTextMode.Rows)
        {
            return Finish(global::Morph.Engine.Aggregate.RunConcatenateText(Context, concatenateTextAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ConcatenateTextAction concatenateColumnsAction)
        {
            return Finish(global::Morph.Engine.Aggregate.RunConcatenateColumns(Context, concatenateColumnsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CallPythonAction callPythonAction)
        {
            return AwaitResult(global::CallPythonActions.RunCallPythonAsync(new ProgressStatusReporter(RunContext), Context, callPythonAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CreateBucketsAction createBucketsAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.CreateBuckets.Run(Context, createBucketsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.StatisticalAggregationAction statisticalAggregationAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.Statistic.StatisticalAggregation.Run(Context, statisticalAggregationAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SystemInformationAction systemInformationAction)
        {
            return Finish(global::SystemInformationEvaluator.EvaluateSystemInformation(Context, systemInformationAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CompareTablesAction compareTablesAction)
        {
            return Finish(FieldsResult(global::ColumnDiffs.CompareTables(Context, compareTablesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ConvertDataTypesAction convertDataTypesAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.ConvertDataTypes.Run(Context, convertDataTypesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExclusiveAccessAction exclusiveAccessAction)
        {
            return AwaitResult(global::ExclusiveAccessActions.RunExclusiveAccess(Context, exclusiveAccessAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CleanUpAction cleanUpAction)
        {
            return Finish(FieldsResult(global::CleanUpEvaluator.CleanUpFields(Context, cleanUpAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExpressionFilterAction expressionFilterAction)
        {
            return Finish(global::Morph.Engine.ExpressionFilter.RunFilterAction(Context, expressionFilterAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RemoveEmptyColumnsAction removeEmptyColumnsAction)
        {
            return Finish(FieldsResult(global::EmptyColumnChecks.FilterEmptyColumns(Context, removeEmptyColumnsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ReorderColumnsAction reorderColumnsAction)
        {
            return Finish(FieldsResult(global::ColumnReorder.ReorderColumns(reorderColumnsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.RepeatRowsAction repeatRowsAction)
        {
            return Finish(FieldsResult(global::RepeatIndexing.RepeatRows(Context, repeatRowsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.RollUpAction rollUpAction)
        {
            return Finish(global::RollUpOperations.ExecuteRollUp(Context, rollUpAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SanitizeAction sanitizeAction)
        {
            return Finish(FieldsResult(global::TextSanitizers.SanitizeFields(Context, sanitizeAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SortAction sortAction)
        {
            return Finish(FieldsResult(global::SortActionMapper.ExecuteSortAction(Context, sortAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SubtotalAction subtotalAction)
        {
            return Finish(FieldsResult(global::SubtotalColumns.ApplySubtotal(Context, subtotalAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.TrimByConditionAction trimByConditionAction)
        {
            return Finish(global::TrimByConditionActions.ApplyTrimByCondition(Context, trimByConditionAction));
        }
        if (Action is global::Morph.CSContracts.Actions.GroupAction groupAction)
        {
            return Finish(global::GroupActionLowering.ApplyGroupAction(Context, groupAction));
        }
        if (Action is global::Morph.CSContracts.Actions.LookupAction lookupAction)
        {
            return Finish(global::LookupColumnBuilder.ExecuteLookup(Context, lookupAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RuleAction ruleAction)
        {
            return Finish(global::RuleEvaluator.ApplyRuleAction(Context, ruleAction));
        }
        if (Action is global::Morph.CSContracts.Actions.AddColumnsAction addColumnsAction)
        {
            return Finish(global::ColumnActions.ApplyAddColumns(Context, addColumnsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ReplaceColumnsAction replaceColumnsAction)
        {
            return Finish(global::ColumnActions.ApplyReplaceColumns(Context, replaceColumnsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.DistributeTotalAction distributeTotalAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.DistributeTotal.Run(Context, distributeTotalAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.MakeDateTimeColumnsAction makeDateTimeColumnsAction)
        {
            return Finish(FieldsResult(global::DateTimeColumnFactory.Run(Context, makeDateTimeColumnsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.RunningTotalAction runningTotalAction)
        {
            return Finish(FieldsResult(global::ColumnRanking.AddRunningTotalField(Context, runningTotalAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.AppendTableAction appendTableAction)
        {
            return Finish(FieldsResult(global::FieldPadding.AppendTable(Context, appendTableAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.CrossMergeAction crossMergeAction)
        {
            return Finish(FieldsResult(global::FieldOps.CrossMergeFields(Context, crossMergeAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.MergeAction mergeAction)
        {
            return Finish(global::MergeActionRunner.RunMerge(Context, mergeAction));
        }
        if (Action is global::Morph.CSContracts.Actions.UnpivotAction unpivotAction)
        {
            return Finish(FieldsResult(global::UnpivotHelpers.UnpivotFields(unpivotAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.NaturalMergeAction naturalMergeAction)
        {
            return Finish(global::NaturalMergeActions.ApplyNaturalMerge(Context, naturalMergeAction));
        }
        if (Action is global::Morph.CSContracts.Actions.PivotAction pivotAction)
        {
            return Finish(FieldsResult(global::PivotHelper.PivotFields(Context, pivotAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.MassReplaceAction massReplaceAction)
        {
            return Finish(FieldsResult(global::MassReplaceHelper.ApplyMassReplace(Context, massReplaceAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ReplaceAction replaceAction)
        {
            return Finish(FieldsResult(global::ReplaceActions.ReplaceFields(Context, replaceAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.EitherTableAction eitherTableAction)
        {
            return Finish(FieldsResult(global::PrimaryFieldSelector.ChoosePrimaryFields(eitherTableAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportDelimitedTextAction exportDelimitedTextAction)
        {
            return Finish(FieldsResult(global::ExportActions.ExportDelimitedText(Context, exportDelimitedTextAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportMicrosoftDataverseAction importMicrosoftDataverseAction)
        {
            return AwaitResult(global::DataverseImportActions.ExecuteAsync(Context, importMicrosoftDataverseAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportGoogleAnalyticsAction importGoogleAnalyticsAction)
        {
            return AwaitResult(global::GoogleAnalyticsImport.RunImportAsync(Context, importGoogleAnalyticsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportGoogleSearchConsoleAction importGoogleSearchConsoleAction)
        {
            return AwaitResult(global::GoogleSearchConsoleActions.RunImportGoogleSearchConsoleAsync(Context, importGoogleSearchConsoleAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportDelimitedTextAction importDelimitedTextAction)
        {
            return Finish(global::ImportHelpers.ExecuteDelimitedTextImport(Context, importDelimitedTextAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportPlainTextAction importPlainTextAction)
        {
            return Finish(global::ImportHelpers.ExecutePlainTextImport(Context, importPlainTextAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportFixedWidthTextAction importFixedWidthTextAction)
        {
            return Finish(global::ImportHelpers.ExecuteFixedWidthTextImport(Context, importFixedWidthTextAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportExcelAction importExcelAction)
        {
            return Finish(global::ImportHelpers.ExecuteExcelImport(Context, importExcelAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportXmlAction importXmlAction)
        {
            return Finish(global::ImportHelpers.ExecuteXmlImport(Context, importXmlAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportJsonAction importJsonAction)
        {
            return Finish(global::ImportHelpers.ExecuteJsonImport(Context, importJsonAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportSpssAction importSpssAction)
        {
            return Finish(global::ImportHelpers.ExecuteSpssImport(Context, importSpssAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportQlikViewAction importQlikViewAction)
        {
            return Finish(global::ImportHelpers.ExecuteQlikViewImport(Context, importQlikViewAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportApacheParquetAction importApacheParquetAction)
        {
            return Finish(global::ImportHelpers.ExecuteParquetImport(Context, importApacheParquetAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportDatasetAction importDatasetAction)
        {
            return Finish(global::ImportHelpers.ExecuteDatasetImport(Context, importDatasetAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportDatasetAction exportDatasetAction)
        {
            return Finish(global::ExportActions.ExportDataset(Context, exportDatasetAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IncomingHttpRequestAction incomingHttpRequestAction)
        {
            return AwaitResult(global::Morph.Engine.IncomingHTTPRequest.Run(Context, incomingHttpRequestAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportApacheParquetAction exportApacheParquetAction)
        {
            return Finish(global::ExportActions.ExportParquet(Context, exportApacheParquetAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportPlainTextAction exportPlainTextAction)
        {
            return Finish(FieldsResult(global::ExportActions.ExportPlainText(Context, exportPlainTextAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportExcelAction exportExcelAction)
        {
            return Finish(global::ExportActions.ExportExcel(Context, exportExcelAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportQlikViewAction exportQlikViewAction)
        {
            return Finish(FieldsResult(global::ExportActions.ExportQlikView(Context, exportQlikViewAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportXmlAction exportXmlAction)
        {
            return Finish(FieldsResult(global::ExportActions.ExportXml(Context, exportXmlAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportTenTenDataAction exportTenTenDataAction)
        {
            return Finish(FieldsResult(global::ExportActions.ExportTenTenData(Context, exportTenTenDataAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.PlaySoundAction playSoundAction)
        {
            return AwaitResult(global::PlaySoundActions.RunPlaySound(Context, playSoundAction));
        }
        if (Action is global::Morph.CSContracts.Actions.FillGapsAction fillGapsAction)
        {
            return Finish(FieldsResult(global::FillHelpers.FillGaps(Context, fillGapsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FilterByTypeAction filterByTypeAction)
        {
            return Finish(FieldsResult(global::RowFilter.FilterRows(Context, filterByTypeAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FilterMinMaxAction filterMinMaxAction)
        {
            return Finish(FieldsResult(global::MinMaxFilter.ApplyMinMaxFilter(Context, filterMinMaxAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FileCommandAction fileCommandAction)
        {
            return AwaitResult(global::FileOperations.ExecuteFileCommandAsync(Context, fileCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.GenerateTextAction generateTextAction)
        {
            return Finish(FieldsResult(global::ActionFieldsHelper.GetActionFields(Context, generateTextAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.HierarchyPathAction hierarchyPathAction)
        {
            return Finish(global::HierarchyPathBuilder.BuildHierarchyColumn(Context, hierarchyPathAction));
        }
        if (Action is global::Morph.CSContracts.Actions.InputAction inputAction)
        {
            return Finish(FieldsResult(global::ColumnFieldCopier.CopyInputFields(Context, inputAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.DropboxCommandAction dropboxCommandAction)
        {
            return AwaitResult(global::DropboxCommandRunner.RunCommandAsync(Context, dropboxCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.OneDriveCommandAction oneDriveCommandAction)
        {
            return AwaitResult(global::Morph.Engine.OneDrive.dvh(Context, oneDriveCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IssueCommandAction issueCommandAction)
        {
            return AwaitResult(global::IssueCommandRunner.RunAsync(Context, issueCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.LookupReplaceAction lookupReplaceAction)
        {
            return Finish(global::LookupReplaceOperations.ExecuteLookupReplace(Context, lookupReplaceAction));
        }
        if (Action is global::Morph.CSContracts.Actions.KeepDuplicatesAction keepDuplicatesAction)
        {
            return Finish(FieldsResult(global::KeepDuplicatesRunner.ExecuteKeepDuplicates(Context, keepDuplicatesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.DeduplicateAction deduplicateAction)
        {
            return Finish(FieldsResult(global::DeduplicateHandler.DeduplicateFields(Context, deduplicateAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.KeepRemoveColumnsAction keepRemoveColumnsAction)
        {
            return Finish(FieldsResult(global::ColumnFilters.FilterColumns(keepRemoveColumnsAction)));
        }
        // The single-purpose column actions take the keep/remove runner's filters: select keeps the named columns,
        // remove drops them.
        if (Action is global::Morph.CSContracts.Actions.SelectColumnsAction selectColumnsAction)
        {
            return Finish(FieldsResult(new global::ColumnFilters.SelectFieldsFilter(selectColumnsAction.ColumnNames).Invoke(selectColumnsAction.FirstInput.Dataset.Fields)));
        }
        if (Action is global::Morph.CSContracts.Actions.RemoveColumnsAction removeColumnsAction)
        {
            return Finish(FieldsResult(new global::ColumnFilters.RemoveFieldsFilter(removeColumnsAction.ColumnNames).Invoke(removeColumnsAction.FirstInput.Dataset.Fields)));
        }
        if (Action is global::Morph.CSContracts.Actions.LinearRegressionAction linearRegressionAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.SimpleLinearRegression.Run(Context, linearRegressionAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.LookupRenameAction lookupRenameAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.Rename.renameColumns(lookupRenameAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ModifyColumnNamesAction modifyColumnNamesAction)
        {
            return Finish(FieldsResult(global::ColumnRenamer.ModifyColumnNames(modifyColumnNamesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.MetadataAction metadataAction)
        {
            return Finish(FieldsResult(global::MetadataFieldBuilder.BuildMetadataFields(Context, metadataAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ParameterTableAction parameterTableAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.ParameterTable.CreateFields(Context, parameterTableAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.PeekAction peekAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.Peek.Apply(Context, peekAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.RenameColumnsAction renameColumnsAction)
        {
            return Finish(FieldsResult(global::ColumnRenamer.RenameColumns(renameColumnsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.RetrieveCatalogItemAction retrieveCatalogItemAction)
        {
            return AwaitResult(global::CatalogItemActionMapper.RunAsync(Context, new LogStatusReporter(RunContext), retrieveCatalogItemAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SearchFilterAction searchFilterAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.SearchFilter.ApplyAction(Context, searchFilterAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SelectColumnsWithLookupAction selectColumnsWithLookupAction)
        {
            return Finish(FieldsResult(global::LookupFieldSelector.SelectLookupFields(Context, selectColumnsWithLookupAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SelectionFilterAction selectionFilterAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.SelectionFilter.eval(Context, selectionFilterAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SequenceAction sequenceAction)
        {
            return Finish(FieldsResult(global::SequenceFields.CreateSequenceField(Context, sequenceAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SharedMemoryAction sharedMemoryAction)
        {
            return AwaitResult(global::SharedMemoryColumns.RunSharedMemoryActionAsync(Context, sharedMemoryAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RunProgramAction runProgramAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.ExternalProgram.execute(Context, runProgramAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.IterateProgramAction iterateProgramAction)
        {
            return Finish(global::Morph.Engine.ExternalProgram.executeIteratedProgram(Context, iterateProgramAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SlidingAggregationAction slidingAggregationAction)
        {
            return Finish(global::SlidingAggregator.ExecuteSlidingAggregation(Context, slidingAggregationAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SubfieldAction subfieldAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.Subfield.subfield(Context, subfieldAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.UploadedFilesAction uploadedFilesAction)
        {
            return Finish(FieldsResult(global::UploadedFilesDataset.BuildUploadedFilesDataset(Context, uploadedFilesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.WaitAction waitAction)
        {
            return AwaitResult(global::Morph.Engine.Wait.Run(Context, waitAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RemoveEmptyRowsAction removeEmptyRowsAction)
        {
            return Finish(FieldsResult(global::RemoveEmptyRowsActionExecutor.RemoveEmptyRows(Context, removeEmptyRowsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.StatusAction statusAction)
        {
            return Finish(global::Morph.Engine.Status.status(Context, new ReportStatusFunc(RunContext), statusAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CreateListAction createListAction)
        {
            return Finish(FieldsResult(global::CreateListBuilder.CreateList(Context, createListAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.MatchAction matchAction)
        {
            return Finish(global::MatchFunctions.ExecuteMatch(Context, matchAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CalendarAction calendarAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.Calendar.BuildFields(calendarAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportODataAction importODataAction)
        {
            return AwaitResult(global::ImportODataActions.ExecuteAsync(Context, importODataAction));
        }
        if (Action is global::Morph.CSContracts.Actions.FetchEmailAction fetchEmailAction)
        {
            return AwaitResult(global::AttachmentFetchFlows.ExecuteFetchEmailAsync(Context, fetchEmailAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SendNtfyMessageAction sendNtfyMessageAction)
        {
            return AwaitResult(global::NtfyActions.RunNtfyAction(Context, sendNtfyMessageAction));
        }
        // Test mode is the free licence's (no feature granted): it refuses an HTML message and adds its note.
        if (Action is global::Morph.CSContracts.Actions.SendEmailAction sendEmailAction)
        {
            return AwaitResult(global::Morph.Engine.Email.Send.SendEmailActionAsync(Context, !Context.Features.UnlimitedTransformations, sendEmailAction));
        }
        if (Action is global::Morph.CSContracts.Actions.TeamsBotAction teamsBotAction)
        {
            return AwaitResult(global::TeamsBotActions.RunTeamsBotAction(Context, teamsBotAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SlackBotAction slackBotAction)
        {
            return AwaitResult(global::SlackBotActionRunner.ExecuteSlackBotAsync(Context, slackBotAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SendPushoverMessageAction sendPushoverMessageAction)
        {
            return AwaitResult(global::Morph.Engine.Pushover.EvaluateSendPushoverMessageAction(Context, sendPushoverMessageAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IncomingWebhooksAction incomingWebhooksAction)
        {
            return AwaitResult(global::WebhookMessageBuilder.GetWebhookMessagesAsync(Context, incomingWebhooksAction));
        }
        if (Action is global::Morph.CSContracts.Actions.AskAiAction askAiAction)
        {
            return AwaitResult(global::AskAiActions.RunAskAiAsync(Context, askAiAction));
        }
        if (Action is global::Morph.CSContracts.Actions.DownloadFileAction downloadFileAction)
        {
            return Finish(global::NetworkActionRunners.DownloadFile(Context, downloadFileAction));
        }
        if (Action is global::Morph.CSContracts.Actions.FileTransferAction fileTransferAction)
        {
            return AwaitResult(global::NetworkActionRunners.RunFileTransfer(Context, fileTransferAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SshCommandAction sshCommandAction)
        {
            return Finish(global::SshCommandRunner.RunSshCommand(Context, sshCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportPipedriveAction importPipedriveAction)
        {
            return AwaitResult(global::PipedriveImportRunner.RunImportAsync(Context, importPipedriveAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ParseJsonAction parseJsonAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.TextParser.ParseJson(Context, parseJsonAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ParseXmlAction parseXmlAction)
        {
            return Finish(global::Morph.Engine.TextParser.ParseXml(Context, parseXmlAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ModifyJsonAction modifyJsonAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.TextParser.ModifyJson(Context, modifyJsonAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SplitJsonArrayAction splitJsonArrayAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.TextParser.SplitJsonArray(Context, splitJsonArrayAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExtractJsonPropertiesAction extractJsonPropertiesAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.TextParser.ExtractJsonProperties(Context, extractJsonPropertiesAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ConstructJsonAction constructJsonAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.TextParser.ConstructJson(Context, constructJsonAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ParseFormSubmissionAction parseFormSubmissionAction)
        {
            return Finish(global::Morph.Engine.TextParser.ParseFormSubmission(Context, parseFormSubmissionAction));
        }
        if (Action is global::Morph.CSContracts.Actions.CatalogCommandAction catalogCommandAction)
        {
            return AwaitResult(global::CatalogCommandRunner.RunCatalogCommandAsync(Context, catalogCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IntervalMergeAction intervalMergeAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.IntervalMerge.intervalMerge(Context, intervalMergeAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExcelCommandAction excelCommandAction)
        {
            return Finish(global::Morph.Engine.ExcelCommand.queryActionExcelCommand(Context, excelCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.EnumerateGroupsAction enumerateGroupsAction)
        {
            return Finish(FieldsResult(global::ActionColumnBuilder.BuildGroupFields(Context, enumerateGroupsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.EnumerateRowsAction enumerateRowsAction)
        {
            return Finish(FieldsResult(global::ActionColumnBuilder.BuildRowFields(Context, enumerateRowsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.GenerateUidsAction generateUidsAction)
        {
            return Finish(FieldsResult(global::ActionColumnBuilder.BuildUidFields(Context, generateUidsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportSqlAction importSqlAction)
        {
            return Finish(global::Morph.Engine.ImportDb.Run(Context, importSqlAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportDbAction exportDbAction)
        {
            return AwaitResult(global::Morph.Engine.ExportDb.exportDbCSharpTask(Context, exportDbAction));
        }
        if (Action is global::Morph.CSContracts.Actions.UpdateDbAction updateDbAction)
        {
            return AwaitResult(global::Morph.Engine.ExportDb.updateDbCSharpTask(Context, updateDbAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SelectDbRowsAction selectDbRowsAction)
        {
            return AwaitResult(global::Morph.Engine.ImportDb.Run(Context, selectDbRowsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SqlCommandAction sqlCommandAction)
        {
            return AwaitResult(global::Morph.Engine.ExportDb.sqlCommandTask(Context, sqlCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.DeleteDbRowsByKeysAction deleteDbRowsByKeysAction)
        {
            return AwaitResult(global::Morph.Engine.ExportDb.deleteDbRowsByKeysCSharpTask(Context, deleteDbRowsByKeysAction));
        }
        if (Action is global::Morph.CSContracts.Actions.WebRequestAction webRequestAction)
        {
            return AwaitResult(global::Morph.Engine.WebRequest.Execute(Context, webRequestAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IterateWebRequestAction iterateWebRequestAction)
        {
            return AwaitResult(global::Morph.Engine.WebRequest.Execute(Context, iterateWebRequestAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportWebApiAction importWebApiAction)
        {
            return AwaitResult(global::Morph.Engine.WebRequest.Execute(Context, importWebApiAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportGoogleSheetsAction importGoogleSheetsAction)
        {
            return AwaitResult(global::GoogleSheetsImportFlow.RunImportAsTask(Context, importGoogleSheetsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportAirtableAction importAirtableAction)
        {
            return AwaitResult(global::AirtableActionRunner.RunImportAirtableAsync(Context, importAirtableAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportAirtableAction exportAirtableAction)
        {
            return AwaitResult(global::AirtableActionRunner.RunExportAirtableAsync(Context, exportAirtableAction));
        }
        if (Action is global::Morph.CSContracts.Actions.AirtableCommandAction airtableCommandAction)
        {
            return AwaitResult(global::AirtableActionRunner.RunAirtableCommandAsync(Context, airtableCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SplitDelimitedTextAction splitDelimitedTextAction)
        {
            return Finish(FieldsResult(global::SplitActionFields.GetDelimitedSplitFields(Context, splitDelimitedTextAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.SplitFixedWidthTextAction splitFixedWidthTextAction)
        {
            return Finish(FieldsResult(global::SplitActionFields.GetFixedWidthSplitFields(Context, splitFixedWidthTextAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.AnonymizeHashAction anonymizeHashAction)
        {
            return Finish(global::CellHashing.ExecuteAnonymizeHash(Context, anonymizeHashAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RegExpAction regExpAction)
        {
            return Finish(global::RegExpColumnActions.ExecuteRegExpAction(Context, regExpAction));
        }
        if (Action is global::Morph.CSContracts.Actions.FileListAction fileListAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.FileList.Evaluate(Context, fileListAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FolderListAction folderListAction)
        {
            return Finish(FieldsResult(global::FolderTableBuilder.Run(Context, folderListAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.FileSplitterAction fileSplitterAction)
        {
            return Finish(FieldsResult(global::ImportHelpers.SplitFileFields(Context, fileSplitterAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportJiraAction importJiraAction)
        {
            return AwaitResult(global::JiraActionRunner.RunJiraImportAsync(Context, importJiraAction));
        }
        if (Action is global::Morph.CSContracts.Actions.JiraCommandAction jiraCommandAction)
        {
            return AwaitResult(global::JiraActionRunner.RunJiraCommandAsync(Context, jiraCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.EmailCommandAction emailCommandAction)
        {
            return AwaitResult(global::EmailActions.RunEmailActionAsync(Context, emailCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportSalesforceAction importSalesforceAction)
        {
            return AwaitResult(global::Morph.Engine.Salesforce.runAsync(Context, importSalesforceAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportSalesforceAction exportSalesforceAction)
        {
            return AwaitResult(global::Morph.Engine.Salesforce.runAsync(Context, exportSalesforceAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SalesforceCommandAction salesforceCommandAction)
        {
            return AwaitResult(global::Morph.Engine.Salesforce.runAsync(Context, salesforceCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ImportSharePointListAction importSharePointListAction)
        {
            return Finish(FieldsResult(global::SharePointActions.ImportSharePointListFields(Context, importSharePointListAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportSharePointListAction exportSharePointListAction)
        {
            return AwaitResult(global::SharePointActions.RunExportSharePointListAsync(Context, exportSharePointListAction));
        }
        if (Action is global::Morph.CSContracts.Actions.SharePointListCommandAction sharePointListCommandAction)
        {
            return AwaitResult(global::SharePointActions.RunSharePointListCommandAsync(Context, sharePointListCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ConstructHttpResponseAction constructHttpResponseAction)
        {
            return Finish(global::Morph.Engine.ConstructHttpResponse.BuildResponse(Context, constructHttpResponseAction));
        }
        if (Action is global::Morph.CSContracts.Actions.DeriveTableAction deriveTableAction)
        {
            return Finish(global::DeriveTableActionRunner.Run(Context, deriveTableAction));
        }
        if (Action is global::Morph.CSContracts.Actions.HaltAction haltAction)
        {
            return Finish(global::HaltActionHandler.ExecuteHaltAction(Context, haltAction));
        }
        if (Action is global::Morph.CSContracts.Actions.DeleteDbRowsAction deleteDbRowsAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.ExportDb.onDeleteDbRows(Context, deleteDbRowsAction)));
        }
        // An iteration runs its module once per input row (both task classes call RunModelAsync);
        // the module of IterateTableAction reads the second input as its input dataset.
        if (Action is global::Morph.CSContracts.Actions.IterateAction iterateAction)
        {
            return AwaitResult(global::Morph.Engine.Iterate.RunIterateAction(new RunModelTask(RunContext), Context, iterateAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IterateTableAction iterateTableAction)
        {
            return AwaitResult(global::Morph.Engine.Iterate.RunIterateTableAction(new ValidateModelTask(RunContext), Context, iterateTableAction));
        }
        if (Action is global::Morph.CSContracts.Actions.IterateColumnAction iterateColumnAction)
        {
            return AwaitResult(global::Morph.Engine.IterateColumn.Run(new ProcessModelTask(RunContext), Context, iterateColumnAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RepeatAction repeatAction)
        {
            return AwaitResult(global::Morph.Engine.Repeat.Run(new RunTableTask(RunContext), Context, repeatAction));
        }
        if (Action is global::Morph.CSContracts.Actions.LabelColumnsAction labelColumnsAction)
        {
            return Finish(FieldsResult(global::ColumnLabeler.LabelColumns(Context, labelColumnsAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.ToDoAction toDoAction)
        {
            return AwaitResult(global::ToDoActions.RunToDoAction(Context, toDoAction));
        }
        if (Action is global::Morph.CSContracts.Actions.ExportGoogleSheetsAction exportGoogleSheetsAction)
        {
            return AwaitResult(global::GoogleSheetsExport.ExportAsync(Context, exportGoogleSheetsAction));
        }
        if (Action is global::Morph.CSContracts.Actions.RaiseIssueAction raiseIssueAction)
        {
            return AwaitResult(global::RaiseIssueActions.ExecuteRaiseIssueAsync(Context, raiseIssueAction));
        }
        if (Action is global::Morph.CSContracts.Actions.TestAAction testAAction)
        {
            return AwaitResult(global::TestActionHandlers.RunTestA(Context, testAAction));
        }
        if (Action is global::Morph.CSContracts.Actions.MorphServerCommandAction morphServerCommandAction)
        {
            return Finish(FieldsResult(global::ActionCommandDispatcher.RunMorphServerCommand(Context, morphServerCommandAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.QlikSenseCommandAction qlikSenseCommandAction)
        {
            return Finish(FieldsResult(global::ActionCommandDispatcher.RunQlikSenseCommand(Context, qlikSenseCommandAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.TableauCommandAction tableauCommandAction)
        {
            return AwaitResult(global::ActionCommandDispatcher.RunTableauCommand(Context, tableauCommandAction));
        }
        if (Action is global::Morph.CSContracts.Actions.QlikCloudCommandAction qlikCloudCommandAction)
        {
            return Finish(FieldsResult(global::ActionCommandDispatcher.RunQlikCloudCommand(Context, qlikCloudCommandAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.TestAction testAction)
        {
            return Finish(FieldsResult(global::Morph.Engine.ImportFile.Sample(testAction)));
        }
        if (Action is global::Morph.CSContracts.Actions.TestBAction testBAction)
        {
            return AwaitResult(global::TestActionHandlers.RunTestB(Context, testBAction));
        }
            return ThrowUnsupported<Ply.Ply<ActionResult>>(null);
        }

        private Ply.Ply<ActionResult> AwaitResult(Task<ActionResult> task)
        {
            TaskAwaiter<ActionResult> awaiter = task.GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref awaiter, new AwaitActionResultContinuation(Action, Context, awaiter));
        }

        private Ply.Ply<ActionResult> Finish(ActionResult result)
        {
            return RunActionWithContext(Action, Context, result);
        }

        private static ActionResult FieldsResult(Field[] fields)
        {
            return new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null);
        }
    }
}

// Arms taken out until their runner (or, where marked, their action type) is in the build; until then
// each of these action kinds ends in ThrowUnsupported. Action type -> what the arm returned:
//   BulkExportDbAction -> AwaitResult(Morph.Engine.ExportDb.bulkExportDbCSharpTask(Context, action))  (ExportDb.BulkExport.cs: its driver's options name SqlDataConnector, out)
//   ExportPowerBiAction -> AwaitResult(ActionCommandDispatcher.RunExportPowerBi(Context, action))  (ActionCommandDispatcher.cs)
//   ImportPowerBiAction -> AwaitResult(ActionCommandDispatcher.RunImportPowerBi(Context, action))  (ActionCommandDispatcher.cs)
//   ImportSasAction -> Finish(ImportHelpers.ExecuteSasImport(Context, action))
//   PowerBiCommandAction -> AwaitResult(ActionCommandDispatcher.RunPowerBiCommand(Context, action))  (ActionCommandDispatcher.cs)
//   ProjectMetadataAction -> Finish(FieldsResult(ColumnBuilding.BuildMetadataFields(Context, action)))  (action type out)
//   SharePointCommandAction -> Finish(FieldsResult(ActionCommandDispatcher.RunSharePointCommand(Context, action)))
