/*
 * Turns quick column and cell commands from the user interface into pipeline actions on the work
 * area's selected table. Each command either adds a new action or, when the active action is
 * already the same kind, edits that action in place. Add stores the active action and table
 * control, then registers a run-completed handler that restores that action's scroll offset once
 * and then removes itself. AddAndRun adds, calculates and, in manual mode, runs the action at
 * once. Update records property changes for undo, then recalculates and refreshes output. WorkArea
 * must be set before any command is used.
 */
#pragma warning disable 1591
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Controls.WorkArea;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;
#endregion

namespace Morph
{
    internal static class ActionAccelerator
    {
        /// <summary>
        /// The active action and table control captured by the latest Add. They are read back when
        /// a run completes, so only the most recent Add's context is remembered.
        /// </summary>
        private static ActionBase _savedActiveAction;
        private static WorkspaceTableControl _savedTblCtl;

        /// <summary>
        /// Puts the table control back at the scroll offset stored for the captured action. It does
        /// nothing if Add has not run yet or if the control has no offset stored for that action.
        /// </summary>
        private static void RestoreActionScrollOffsetsAfterRun()
        {
            if (_savedTblCtl == null || _savedActiveAction == null)
                return;
            if (_savedTblCtl.ActionScrollOffsets.ContainsKey(_savedActiveAction))
                _savedTblCtl.SetScrollOffset(_savedTblCtl.ActionScrollOffsets[_savedActiveAction]);
        }

        /// <summary>
        /// Registered by Add. It unregisters itself after restoring the offset, so later runs do
        /// not keep resetting the user's scroll position.
        /// </summary>
        private static void runManager_RunCompleted(object sender, EventArgs e)
        {
            RestoreActionScrollOffsetsAfterRun();

            AutoRunService.RemoveRunCompletedHandler(runManager_RunCompleted);
        }

        #region properties
        /// <summary>
        /// While this is null the three properties below return null, but most commands dereference
        /// WorkArea or ActiveAction directly and expect it to be set.
        /// </summary>
        public static WorkAreaControl WorkArea { get; set; }

        public static ActionBase ActiveAction => WorkArea?.ActiveAction;

        public static Table SelectedTable => WorkArea?.SelectedTable;

        public static WorkspaceTableControl SelectedTableControl => WorkArea?.SelectedTableControl;
        #endregion

        #region add/update actions
        /// <summary>
        /// When no table is selected the call is ignored. Otherwise the action is inserted and
        /// calculated. In auto-run mode running is left to the auto-run service; otherwise the
        /// action is run and output refreshed immediately.
        /// </summary>
        public static void AddAndRun(ActionBase action)
        {
            if (SelectedTable == null)
                return;

            Add(action);

            action.Calculate();

            if (!WorkArea.Module.AutoRun) // manual mode: run the action we just edited immediately
                AutoRunService.RunActionAndUpdateOutput(action);
        }

        /// <summary>
        /// The scroll context is captured and the handler hooked before insertion, so the handler
        /// is already in place for the run that follows. Passing false leaves IsEdited untouched;
        /// the selection filter, rule and rename shortcuts do this.
        /// </summary>
        private static void Add(ActionBase action, bool setIsEdited = true)
        {
            if (SelectedTable == null)
                return;

            _savedActiveAction = ActiveAction;
            _savedTblCtl = SelectedTableControl;
            
            AutoRunService.AddRunCompletedHandler(runManager_RunCompleted);

            if (setIsEdited)
                action.IsEdited = true;

            WorkArea.AddActionToTable(SelectedTableControl, action);
        }

        /// <summary>
        /// Commits an in-place edit of an existing action. The recorded old and new values go to
        /// the undo service, then the action is validated and recalculated, its dependents are
        /// invalidated and callers are flagged for recalculation. Finally output is refreshed
        /// (auto-run) or the action itself is run (manual), and the active action is reselected.
        /// </summary>
        private static void Update(ActionBase action, ChangeRecorder propertyChanges)
        {
            Loggers.Ui.Debug("ActionAccelerator.Update action {0} worksheet {1} {2}", action.DisplayNameAndLocation, action.Module.DisplayName, StringUtil.JoinStringList(propertyChanges.ToList(), ", "));

            UndoService.AcceptPropertyChanges(new PropertyChangeMessage(propertyChanges, null));
            action.ValidateProperties();
            action.Calculate();
            ModelServices.InvalidateDependentActions(action.Module, action);
            action.Module.CallersRequireRecalculation = true;

            if (action.Module.AutoRun) // automatic mode
                AutoRunService.UpdateOutput();
            else
            {
                // manual mode: run the action we just edited immediately
                AutoRunService.RunActionAndUpdateOutput(action);
            }

            WorkArea.IsActiveActionSelected = true;
        }
        #endregion

        #region actions with presets
        /// <summary>
        /// Inserts new calculated columns next to the selection. Each name comes from the action
        /// type's localized description, made unique against the current output, so the selected
        /// names only set how many columns are added and where they go. When the output is invalid
        /// the names stay empty.
        /// </summary>
        public static void AddAddColumnsAction(List<string> columnNames)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var action = new AddColumnsAction();
            var sanitizedColumnNamesInTable = new List<string>();

            // The current output's field names seed the uniqueness check. With an invalid output
            // this list stays empty and the loop generates no names.
            if (ActiveAction.IsOutputValid)
                sanitizedColumnNamesInTable = ActiveAction.FirstOutput.Dataset.FieldNames.ToList();

            for (var index = 0; index < columnNames.Count; index++)
            {
                var sanitizedColumnName = string.Empty;
                if (ActiveAction.IsOutputValid)
                {
                    // Example: with output fields A and B and two selected columns, the first call
                    // sees A and B. The second call sees A, B and the first generated name, so it
                    // cannot pick that name again.
                    sanitizedColumnName = MorphUtil.SanitizeColumnName(typeof(AddColumnsAction).GetLocalizedDescription(),
                         sanitizedColumnNamesInTable);

                    // Add the sanitized name to the list so that subsequent sanitizations will be calculated correctly.
                    sanitizedColumnNamesInTable.Add(sanitizedColumnName);
                }

                // A new AddColumnsAction already holds one column slot. That slot is filled for
                // the first name, and later names append new pairs.
                if (index == 0)
                    action.Columns[0].Name = sanitizedColumnName;
                else
                    action.Columns.Add(new NameExpressionPair(sanitizedColumnName));
            }

            // The insert anchor is the last selected column. When that is also the last column of
            // the current output, the new columns go to the end; otherwise they go right after it.
            var afterColumn = columnNames[columnNames.Count - 1];
            // Example: with output columns A, B, C, a selection ending in C gives Rightmost, while
            // one ending in A gives After A. With an invalid output or no fields, After is always
            // used.
            if (ActiveAction.IsOutputValid && ActiveAction.FirstOutput.Dataset.Fields.Length > 0 &&
                ActiveAction.FirstOutput.Dataset.Fields[ActiveAction.FirstOutput.Dataset.Fields.Length - 1].Name == afterColumn) // if afterColumn is the last column in the dataset
                action.InsertPosition = new ColumnPositionRule(false) { Position = ColumnPosition.Rightmost }; // add new columns at the end
            else
                action.InsertPosition = new ColumnPositionRule(false) { Position = ColumnPosition.After, AfterColumnName = afterColumn }; // add new columns after the specified column

            AddAndRun(action);
        }

        /// <summary>
        /// Adds one new column per selected column. Its expression is the selected name passed
        /// through StringUtil.InBrackets, and its name is that selected name made unique against
        /// the current output. The caller decides where the columns are inserted.
        /// </summary>
        public static void AddAddColumnsAction(List<string> columnNames, ColumnPositionRule insertPosition)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var action = new AddColumnsAction();
            var sanitizedColumnNamesInTable = new List<string>();

            if (ActiveAction.IsOutputValid)
                sanitizedColumnNamesInTable = ActiveAction.FirstOutput.Dataset.FieldNames.ToList();
            for (var index = 0; index < columnNames.Count; index++)
            {
                var namePart = string.Empty;
                if (ActiveAction.IsOutputValid)
                {
                    namePart = MorphUtil.SanitizeColumnName(columnNames[index],
                         sanitizedColumnNamesInTable);
                    sanitizedColumnNamesInTable.Add(namePart);
                }
                
                var expressionPart = StringUtil.InBrackets(columnNames[index]);

                // As in the other overload, the first slot is filled in place, with both name and
                // expression.
                if (index == 0)
                {
                    action.Columns[0].Name = namePart;
                    action.Columns[0].Expression = new TypifiedExpression(expressionPart);
                }
                else
                    action.Columns.Add(new NameExpressionPair(namePart, expressionPart));
            }

            action.InsertPosition = insertPosition;

            AddAndRun(action);
        }

        /// <summary>
        /// Keeps only the given columns, listed in the order received.
        /// </summary>
        public static void AddSelectColumnsAction(List<string> columnNames)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var action = new KeepRemoveColumnsAction(KeepRemoveColumnsMode.Keep);
            columnNames.ForEach(col => action.ColumnNames.Add(col));

            AddAndRun(action);
        }

        /// <summary>
        /// Adds a selection filter that holds only the column name. It is neither run nor marked
        /// edited.
        /// </summary>
        public static void AddSelectionFilterAction(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return;

            Add(new SelectionFilterAction(columnName), false);
        }

        /// <summary>
        /// Wraps the single cell in a one-element CellSet and defers to the set overload.
        /// </summary>
        public static void AddSelectionFilterAction(string columnName, Cell selectedValue, bool removeSelectedValues)
        {
            if (string.IsNullOrEmpty(columnName) || selectedValue == null)
                return;

            AddSelectionFilterAction(columnName, new CellSet(new[] { selectedValue }), removeSelectedValues);
        }

        /// <summary>
        /// A null set or an empty column name is ignored; otherwise the configured filter is added
        /// and run.
        /// </summary>
        public static void AddSelectionFilterAction(string columnName, CellSet selectedValues, bool removeSelectedValues)
        {
            if (string.IsNullOrEmpty(columnName) || selectedValues == null)
                return;

            var action = new SelectionFilterAction
            {
                ColumnName = columnName,
                Values = selectedValues,
                RemoveSelectedValues = removeSelectedValues
            };

            AddAndRun(action);
        }

        /// <summary>
        /// The search string is stored as value-or-list typified text. An empty column name or
        /// search string makes the call a no-op.
        /// </summary>
        public static void AddSearchFilterAction(string columnName, string searchString, bool removeMatching)
        {
            if (string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(searchString))
                return;

            var action = new SearchFilterAction
            {
                ColumnName = columnName,
                SearchString = new TypifiedText(searchString, TypifiedTextType.ValueorList),
                RemoveMatching = removeMatching
            };

            AddAndRun(action);
        }

        /// <summary>
        /// The condition is not checked here; AddAndRun still ignores the call when no table is
        /// selected.
        /// </summary>
        public static void AddExpressionFilterAction(string condition)
        {
            AddAndRun(new ExpressionFilterAction(condition));
        }

        /// <summary>
        /// expression, when given, is a format string whose {0} receives each column's ColumnName()
        /// text. Example: Trim({0}) on columns A and B yields two pairs, each wrapping its own
        /// column's text. The action is added but not run.
        /// </summary>
        public static void AddReplaceColumnsAction(List<string> columnNames, string expression = null)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var nameExpressionPairs = new NameExpressionPairCollection();
            columnNames.ForEach(col => nameExpressionPairs.Add(new NameExpressionPair(col)));

            if (!string.IsNullOrEmpty(expression))
                foreach (var nameExpressionPair in nameExpressionPairs)
                    nameExpressionPair.Expression.Value = string.Format(expression, nameExpressionPair.Name.ColumnName());

            Add(new ReplaceColumnsAction(nameExpressionPairs));
        }

        /// <summary>
        /// Adds a rule that replaces the given existing column (IsNewColumn false), without running
        /// it or marking it edited.
        /// </summary>
        public static void AddRuleAction(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return;
            Add(new RuleAction { AddReplaceColumn = { ColumnName = columnName, IsNewColumn = false } }, false);
        }

        /// <summary>
        /// If the active action renames columns and none of the selected names appears as a Name2
        /// in it, the names are appended with empty second names and committed through Update, so
        /// the edit is undoable. Otherwise a new rename action is added and left unrun.
        /// </summary>
        public static void AddRenameColumnsAction(List<string> columnNames)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            if (ActiveAction is RenameColumnsAction renameColumnsAction)
            {
                if (!renameColumnsAction.Names.Select(d => d.Name2).Intersect(columnNames).Any())
                {
                    // Taken before mutation, so the recorder holds both the old and the new
                    // collections.
                    var originalNames = renameColumnsAction.Names.Clone();

                    columnNames.ForEach(col => renameColumnsAction.Names.Add(new NamePair(col, string.Empty)));

                    var propertyChanges = new ChangeRecorder();
                    propertyChanges.Add(renameColumnsAction);
                    propertyChanges.AddAccessors("Names", originalNames, renameColumnsAction.Names);
                    
                    Update(renameColumnsAction, propertyChanges);

                    return;
                }
            }

            var namePairCollection = new NamePairCollection();
            columnNames.ForEach(col => namePairCollection.Add(new NamePair(col, string.Empty)));
            Add(new RenameColumnsAction(namePairCollection), false);
        }

        /// <summary>
        /// Moves columnNames1 as a block. The first name goes to firstColumnPosition relative to
        /// columnName2, and each later name goes right after its predecessor. If the active action
        /// already reorders, the new rules are appended to its existing ones and committed through
        /// Update; otherwise a new reorder action is added, not run.
        /// </summary>
        public static void AddReorderColumnsAction(List<string> columnNames1, string columnName2, ColumnPosition firstColumnPosition)
        {
            if (columnNames1.IsListNullOrEmpty())
                return;

            if (ActiveAction is ReorderColumnsAction currentAction)
            {
                // The first clone stays untouched as the undo "before" value. The second receives
                // the new rules and replaces the action's collection.
                var originalRules = currentAction.PositionRules.Clone();
                var originalPositionRules = currentAction.PositionRules.Clone();
                AddColumnPositionRules(originalPositionRules, columnNames1, columnName2, firstColumnPosition);
                
                currentAction.PositionRules = originalPositionRules;

                var propertyChanges = new ChangeRecorder();
                propertyChanges.Add(currentAction);
                propertyChanges.AddAccessors("PositionRules", originalRules, currentAction.PositionRules);
                Update(currentAction, propertyChanges);

                return;
            }

            var positions = new ColumnPositionRuleCollection();
            AddColumnPositionRules(positions, columnNames1, columnName2, firstColumnPosition);

            Add(new ReorderColumnsAction(positions));
        }

        /// <summary>
        /// Example: names X, Y, Z with columnName2 B and position After give X after B, Y after X,
        /// Z after Y. This keeps the block contiguous in the given order.
        /// </summary>
        private static void AddColumnPositionRules(ColumnPositionRuleCollection rules, List<string> columnNames1, string columnName2, ColumnPosition firstColumnPosition)
        {
            for (var index = 0; index <= columnNames1.Count - 1; index++)
            {
                var position = (index == 0) ? firstColumnPosition : ColumnPosition.After;
                var afterColumnName = (index == 0) ? columnName2 : columnNames1[index - 1];

                rules.Add(new ColumnPositionRule(position, columnNames1[index], afterColumnName));
            }
        }

        /// <summary>
        /// Every selected column gets the same sort order, added in list order, and the action is
        /// run.
        /// </summary>
        public static void AddSortAction(List<string> columnNames, SortOrder sortOrder)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var sortCols = new SortColumnCollection();
            columnNames.ForEach(col => sortCols.Add(new SortColumn(col, sortOrder)));

            AddAndRun(new SortAction(sortCols));
        }

        /// <summary>
        /// Builds a row keep/remove action from a condition label. The OnlyIfInAllColumns label
        /// maps to keep-duplicates or deduplicate. The error, text and number labels map to a type
        /// filter whose RemoveSelectedValues is the inverse of keep. Every other label is expected
        /// to be one of the expression templates below, and an unknown label throws.
        /// </summary>
        private static void AddKeepRemoveAction(List<string> columnNames, string condition, bool keep)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var colNameCollection = new StringCollection(columnNames);
            ActionBase action = null;

            // Labels are matched by string equality against the Strings constants, so callers must
            // pass one of those exact values.
            if (condition == Strings.OnlyIfInAllColumns)
            {
                if (keep) action = new KeepDuplicatesAction(colNameCollection);
                else action = new DeduplicateAction(colNameCollection);
            }
            else if (condition == Strings.OnlyIfErrorOccurs) action = new FilterByTypeAction { ColumnNames = colNameCollection, FilterAllColumns = false, FilterError = true, RemoveSelectedValues = !keep };
            else if (condition == Strings.OnlyIfAllValuesAreText) action = new FilterByTypeAction { ColumnNames = colNameCollection, FilterAllColumns = false, FilterText = true, RemoveSelectedValues = !keep };
            else if (condition == Strings.OnlyIfAllValuesAreNumber) action = new FilterByTypeAction { ColumnNames = colNameCollection, FilterAllColumns = false, FilterNumber = true, RemoveSelectedValues = !keep };
            else
            {
                var expressionParts = new List<string>();

                foreach (var column in columnNames)
                {
                    String conditionExpressionParts;
                    #region translate
                    // Each template's {0} receives the raw column name. The even-row template
                    // ignores it, so it yields the same part for every column.
                    switch (condition)
                    {
                        case Strings.OnlyIfSelectedValuesAreZero:
                            conditionExpressionParts = @"{0} = 0";
                            break;

                        case Strings.OnlyIfSelectedValuesAreNotZero:
                            conditionExpressionParts = @"{0} <> 0";
                            break;

                        case Strings.OnlyIfSelectedValuesIsPositive:
                            conditionExpressionParts = @"{0} > 0";
                            break;

                        case Strings.OnlyIfSelectedValuesAreNegative:
                            conditionExpressionParts = @"{0} < 0";
                            break;

                        case Strings.OnlyIfSelectedValuesAreTrue:
                            conditionExpressionParts = @"{0}";
                            break;

                        case Strings.OnlyIfSelectedValuesAreFalse:
                            conditionExpressionParts = @"Not {0}";
                            break;

                        case Strings.OnlyIfEvenValuesExist:
                            conditionExpressionParts = @"{0} Mod 2 = 0";
                            break;

                        case Strings.OnlyInEvenRows:
                            conditionExpressionParts = @"Row() Mod 2 = 0";
                            break;

                        case Strings.OnlyIfSelectedValuesAreEmpty:
                            conditionExpressionParts = @"Len({0}) = 0";
                            break;

                        default:
                            throw new Exception("Unsupported case in ActionAccelerator.AddKeepRemoveAction()");
                    }
                    #endregion

                    expressionParts.Add(string.Format(conditionExpressionParts, column));
                }

                // Example: keep with columns A, B and the zero label gives "A = 0", a newline,
                // then "and B = 0". Remove wraps the same text in not (...), dropping only the
                // rows where every part holds.
                if (keep) action = new ExpressionFilterAction(string.Join("" + Environment.NewLine + "and ", expressionParts));
                else action = new ExpressionFilterAction(@"not (" + string.Join("" + Environment.NewLine + "and ", expressionParts) + @")");
            }

            AddAndRun(action);
        }

        public static void AddKeepAction(List<string> columnNames, string condition)
        {
            AddKeepRemoveAction(columnNames, condition, true);
        }

        public static void AddRemoveAction(List<string> columnNames, string condition)
        {
            AddKeepRemoveAction(columnNames, condition, false);
        }

        /// <summary>
        /// If the active action already removes columns, the names are appended to it and committed
        /// through Update. Otherwise a new remove-columns action is added and run.
        /// </summary>
        public static void AddRemoveColumnsAction(List<string> columnNames)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            if (ActiveAction is KeepRemoveColumnsAction currentAction && currentAction.Mode == KeepRemoveColumnsMode.Remove)
            {
                var origColumnNames = currentAction.ColumnNames.Clone();

                columnNames.ForEach(col => currentAction.ColumnNames.Add(col));

                var propertyChanges = new ChangeRecorder();
                propertyChanges.Add(currentAction);
                propertyChanges.AddAccessors("ColumnNames", origColumnNames, currentAction.ColumnNames);

                Update(currentAction, propertyChanges);
                return;
            }

            var kraction = new KeepRemoveColumnsAction(KeepRemoveColumnsMode.Remove);
            columnNames.ForEach(col => kraction.ColumnNames.Add(col));
            AddAndRun(kraction);
        }

        /// <summary>
        /// A single column is always aggregated, and for Sum or Average it is also listed in
        /// badColumNames. With several columns, each is looked up in the active output: missing
        /// ones are skipped, ones suggested as Text go only to badColumNames, and the rest are
        /// aggregated. The action is added, not run.
        /// </summary>
        public static void AddAggregateAction(List<string> columnNames, Aggregation aggregation)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var aggregateCols = new AggregateColumnCollection();
            var badColumNames = new StringCollection();

            if (columnNames.Count == 1)
            {
                aggregateCols.Add(new AggregateColumn(columnNames[0], aggregation));

                if (aggregation.IsOneOf(Aggregation.Sum, Aggregation.Average)) badColumNames.Add(columnNames[0]);
            }
            else
            {
                foreach (var columnName in columnNames)
                {
                    FSharpOption<Field> field = ActiveAction.FirstOutput.Dataset.FindField(columnName);
                    // FindField returns an F# option, and either form of absence skips the name.
                    if (field == null || field == FSharpOption<Field>.None)
                        continue;

                    if (TypeDetector.SuggestColumnType(field.Value) == ColumnType.Text)
                        badColumNames.Add(columnName);
                    else
                        aggregateCols.Add(new AggregateColumn(columnName, aggregation));
                }
            }

            Add(new AggregateAction(aggregateCols, badColumNames));
        }

        /// <summary>
        /// One concatenation entry per selected column, in order. The action is added but not run.
        /// </summary>
        public static void AddConcatenateTextAction(List<string> columnNames)
        {
            if (columnNames.IsListNullOrEmpty())
                return;

            var concatenateTextColumns = new ConcatenateTextColumnCollection();
            foreach (var columnName in columnNames)
                concatenateTextColumns.Add(new ConcatenateTextColumn(columnName));

            Add(new ConcatenateTextAction(concatenateTextColumns));
        }

        /// <summary>
        /// Does nothing when the active output is invalid. For Date, a format is detected from the
        /// current data: on success it is set and the action is run; on failure a warning is shown
        /// and the action is added unrun without a format. Decimal is added unrun, Number is run
        /// with columnFormat, and any other conversion is ignored.
        /// </summary>
        public static void AddConvertDataTypesAction(List<string> columnNames, DataTypeConversion conversion, ColumnFormat columnFormat = ColumnFormat.None)
        {
            if (!ActiveAction.IsOutputValid)
                return;

            switch (conversion)
            {
                case DataTypeConversion.Date:
                    var tuple = ConvertDataTypes.detectFormats(ActiveAction.FirstOutput.Dataset, columnNames, conversion);

                    if (tuple.Item1)
                        AddAndRun(new ConvertDataTypesAction(columnNames, conversion)
                        { Format = new TypifiedText(tuple.Item2, TypifiedTextType.ValueorList) });
                    else
                    {
                        MessageDisplay.ShowWarning(Strings.FormatRecommendationFailed);
                        Add(new ConvertDataTypesAction(columnNames, conversion));
                    }

                    break;
                case DataTypeConversion.Decimal:
                    // Example: a culture whose decimal separator is "," selects Comma, as does any
                    // separator other than ".".
                    var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? DecimalSeparator.Point : DecimalSeparator.Comma;

                    Add(new ConvertDataTypesAction(columnNames, conversion){DecimalSeparator = decimalSeparator});
                    break;
                case DataTypeConversion.Number:
                    AddAndRun(new ConvertDataTypesAction(columnNames, conversion)
                    {NumberFormat = columnFormat});
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// rowCount is wrapped as a typified number without any range check, and the action is
        /// added and run.
        /// </summary>
        public static void AddTrimTableAction(int rowCount, bool processBottomRows, bool removeRows)
        {
            AddAndRun(new TrimTableAction
            {
                RowCount = new TypifiedNumber(rowCount),
                ProcessBottomRows = processBottomRows,
                RemoveRows = removeRows
            });
        }

        /// <summary>
        /// Builds a condition "[column] = value" from the clicked cell. Text and error cells are
        /// quoted, booleans become the typified true/false literals, empty cells use Strings.Empty,
        /// and other cells use their content unchanged. Example: a text cell abc in column Name
        /// gives the bracketed Name, " = " and quoted abc.
        /// </summary>
        public static void AddTrimByConditionAction(string columnName, Cell cell, bool deleteRowsBelow)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
                return;

            var value = String.Empty;

            if (cell != null)
            {
                if (cell.IsText || cell.IsError) value = StringUtil.InQuotes(cell.Content);
                else if (cell.IsBoolean) value = ((Cell.Boolean)cell).Item ? TypifiedText.True : TypifiedText.False;
                else if (cell.IsNothing) value = Strings.Empty;
                else value = cell.Content;
            }

            var action = new TrimByConditionAction
            {
                Condition = String.Format("{0} = {1}", StringUtil.InBrackets(columnName), value),
                DeleteRowsBelow = deleteRowsBelow
            };

            AddAndRun(action);
        }

        /// <summary>
        /// Adds the query as a new table in the selected workspace rather than as a step on the
        /// selected table. When output is given, it overrides the action's output. Add is not used
        /// here, so no scroll restore is registered.
        /// </summary>
        public static void AddImportSqlAction(Query query, string tableName, Dataset output = null)
        {
            var action = new ImportSqlAction(query);
            if (output != null)
            {
                action.OverrideOutput = output;
            }

            action.IsEdited = true;

            WorkArea.AddTableToSelectedWorkspace(action, tableName: tableName, isUserAdded: true);
        }

        /// <summary>
        /// The chosen cell becomes a one-element value set with particular-value removal turned on.
        /// removeSelectedValues sets RemoveSelectedParticularValues.
        /// </summary>
        public static void AddCleanUpAction(string columnName, Cell selectedValue, bool removeSelectedValues)
        {
            if (string.IsNullOrEmpty(columnName) || selectedValue == null)
                return;

            var action = new CleanUpAction();
            action.ColumnName = columnName;
            action.Values = new CellSet(new[] { selectedValue });
            action.RemoveParticularValues = true;
            action.RemoveSelectedParticularValues = removeSelectedValues;

            AddAndRun(action);
        }

        /// <summary>
        /// Type filter on a single column, with one flag per value type. remove defaults to false
        /// and is copied to RemoveSelectedValues.
        /// </summary>
        public static void AddFilterByTypeAction(string columnName, bool filterText, bool filterNumber, bool filterBoolean, bool filterError, bool filterEmpty, bool remove = false)
        {
            if (string.IsNullOrEmpty(columnName)) return;

            var action = new FilterByTypeAction
            {
                ColumnNames = new StringCollection(columnName),
                FilterAllColumns = false,
                FilterText = filterText,
                FilterNumber = filterNumber,
                FilterBoolean = filterBoolean,
                FilterError = filterError,
                FilterEmpty = filterEmpty,
                RemoveSelectedValues = remove
            };

            AddAndRun(action);
        }

        /// <summary>
        /// Asks for a replacement through a dialog and stops if the dialog returns false. If the
        /// active action is a replace on the same column, the cell's entry is added or overwritten
        /// and committed through Update, returning early if the value is unchanged. Otherwise a new
        /// replace action with that one pair is added and run.
        /// </summary>
        public static void AddReplaceAction(string columnName, Cell cell)
        {
            if (string.IsNullOrEmpty(columnName) || cell == null)
                return;

            string replacement;
            if (!CellReplaceDialog.ShowCellReplaceDialog(cell.ToString(), out replacement))
                return;

            if (ActiveAction is ReplaceAction currentAction && currentAction.ColumnName == columnName)
            {
                var containsKey = currentAction.Values.ContainsKey(cell);
                if (containsKey == true && currentAction.Values[cell] == replacement) return; // no change, bail

                // Both the before and after values given to the recorder are clones of the
                // collection.
                ReplaceSet origReplaceSet = currentAction.Values.Clone();
                if (containsKey) currentAction.Values[cell] = replacement;
                else currentAction.Values.Add(cell, replacement);

                ChangeRecorder propertyChanges = new ChangeRecorder();
                propertyChanges.Add(currentAction);
                propertyChanges.AddAccessors("Values", origReplaceSet, currentAction.Values.Clone());
                currentAction.Calculate();
                Update(currentAction, propertyChanges);
            }
            else AddAndRun(new ReplaceAction { ColumnName = columnName, Values = new ReplaceSet(cell, replacement) });
        }
    }
}
#pragma warning restore 1591
