using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

using Microsoft.FSharp.Core;

using Morph.FSContracts;
using Morph.DataServices;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// Abstract base class for all MetaMorph Actions.
    public abstract partial class ActionBase : IXmlPersistable
    {
        private readonly Morph.CSContracts.Documentation.InputOutputDescription inputOutputDescription;

        public ActionBase(int inputCount, int outputCount)
        {
            // Output gets outputCount datasets, each bound to this action; with 0 it stays empty
            // and FirstOutput throws.
            InputCount = inputCount;
            Output = new Collection<ModelMetaDataset>();
            for (int i = 1; i <= outputCount; i++)
            {
                Output.Add(new ActionMetaDataset(this));
            }
            Stopwatch = new Stopwatch();
            // The decimal separator is copied from the static default at construction, so later
            // changes to DefaultDecimalSeparator do not affect existing actions.
            if (this is IActionWithDecimalSeparator action)
            {
                action.DecimalSeparator = DefaultDecimalSeparator;
            }
            ModificationState = Morph.CSContracts.ModificationState.Created;
        }

        /// When overridden in a subclass, this property describes the action it represents; it is used as the tooltip in the GUI.
        public abstract string Description { get; }

        /// When overridden in a subclass, this method should return a deep copy of the action.
        public abstract ActionBase Clone();

        /// When overridden in a subclass, this method should add documentation for the action to the specified step.
        public abstract void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors);

        /// The table that contains the action.
        public Table Table { get; set; }

        /// Ensures that only if all properties are valid can an action be run.
        public bool ArePropertiesValid { get; set; }

        /// The inputs of the action. An action may have zero, one or two inputs.
        public Collection<ModelMetaDataset> Input { get; private set; } = new Collection<ModelMetaDataset>();

        /// The output(s) of the action. An action has either one or zero outputs.
        public Collection<ModelMetaDataset> Output { get; private set; }

        /// All warnings marked as errors.
        public FSharpOption<Error[]> RunErrors { get; set; } = FSharpOption<Error[]>.None;

        /// All warnings marked as warnings.
        public Warning[] RunWarnings { get; set; } = Array.Empty<Warning>();

        /// All parameter names encountered within this action's properties.
        public List<string> RefParameterNames { get; set; } = new List<string>();

        /// The columns that are referenced within this action.
        public List<string> RefColumnNames { get; set; } = new List<string>();

        /// True when this action has been visited by the dependency graph.
        public bool IsVisited { get; set; }

        /// The number of input parameters the action has.
        public int InputCount { get; private set; }

        /// The second table of this action (i.e. a table contained in the enclosing group); this property is used by actions that can operate on two tables; the input table setting is then called first table.
        public virtual Table SecondTable { get; set; }

        /// Holds the name of the second table of this action if it can operate on two tables (after the action has been read it may contain a table name that does not actually exist in the data store).
        public virtual string SecondTableName { get; set; }

        /// Specifies whether the metadata store (subscribing to some endpoint) still contains the second table.
        public bool SecondTableExists { get; set; }

        public WarningMode WarningMode { get; set; }

        public bool AutoStatus { get; set; }

        /// Returns the name of the property that contains the second table. By default, this property handles updating of a second table on table rename.
        public virtual string SecondTablePropertyName => "table2Name";

        /// Returns the display name of the property that contains the second table. By default, this property handles updating of a second table on table rename.
        public virtual string SecondTablePropertyDisplayName => "Table 2";

        /// Message that handles updating a table reference in the action in the GUI when a table has been renamed.
        public virtual void HandleSecondTableRename(Table table, string newName)
        {
        }

        /// This property contains data for referring to inputs and outputs within the action; this information is used mainly for converting actions into documentation.
        public virtual Morph.CSContracts.Documentation.InputOutputDescription InputOutputDescription => inputOutputDescription;

        /// Stores a user-entered note/comment about an action. 
        public string Note { get; set; } = string.Empty;

        /// Specifies whether the user has edited some settings of the action (in the GUI) since it was saved last time.
        public bool IsEdited { get; set; }

        /// Records the time point when calculation starts and ends.
        public Stopwatch Stopwatch { get; private set; }

        /// Typically returns empty, but may be specialized by concrete actions.
        public virtual string ImageNameSuffix => string.Empty;

        /// Typically returns empty, but should be specialized by concrete actions.
        public virtual string ImageName => string.Empty;

        /// When overridden in a subclass of the action, this message performs the actual calculation that produces the output of the action.
        public virtual void Calculate()
        {
        }

        /// Holds the lineage and properties of all columns that involved in the action's calculations.
        public MetaColumnStore MetaColumns { get; private set; } = new MetaColumnStore();

        /// Holds modification state that the action is in.
        public ModificationState ModificationState { get; set; }

        /// Describes what causes the action to be skipped - explicitly in the GUI or implicitly because of a preceding skip action whose condition yields true.
        public ActionEnabledState EnabledState { get; set; }

        /// Specifies whether the action is skipped due to the user explicitly unchecking its enabled box in the GUI.
        public bool IsDisabled => MorphUtil.IsCurrentlyDisabled(EnabledState);

        /// Specifies whether the action is explicitly enabled by the user; the opposite of IsDisabled.
        public bool IsEnabled => MorphUtil.IsCurrentlyEnabled(EnabledState);

        /// The input dataset of the action; the first input dataset by convention.
        public ModelMetaDataset FirstInput
        {
            get { return Input.Count > 0 ? Input[0] : null; }
            // Throws when the action declares no inputs, even when setting null. A non-null value
            // replaces slot 0 or fills the empty list.
            set
            {
                CheckInputCount(1);
                if (value != null)
                {
                    if (Input.Count == 0)
                    {
                        Input.Add(value);
                    }
                    else
                    {
                        Input.RemoveAt(0);
                        Input.Insert(0, value);
                    }
                }
                // If the input was removed (set to null) and there exists only two inputs, here we remove the first one that correspond to this "shifting" phenomena.
                else if (Input.Count > 0)
                {
                    Input.RemoveAt(0);
                }
            }
        }

        /// The second input dataset of the action; valid for two-input actions only.
        public ModelMetaDataset SecondInput
        {
            get { return Input.Count > 1 ? Input[1] : null; }
            // Throws on one-input actions, even when setting null.
            set
            {
                CheckInputCount(2);
                if (value != null)
                {
                    // Slot 0 is padded with null so the value lands at index 1. FirstInput then
                    // reads null until it is set.
                    if (Input.Count == 0)
                    {
                        Input.Add(null);
                        Input.Add(value);
                    }
                    else if (Input.Count == 1)
                    {
                        Input.Add(value);
                    }
                    else
                    {
                        Input.RemoveAt(1);
                        Input.Insert(1, value);
                    }
                }
                // If the input was removed (set to null) and there exists only two inputs, here we remove the second one that correspond to this "shifting" phenomena.
                else if (Input.Count > 1)
                {
                    Input.RemoveAt(1);
                }
            }
        }

        /// This simple validation is to ensure that we do not try to reference the input with index 1 (second input) if we have actions like DIR and URLSOURCE which parameter count is 1.
        private void CheckInputCount(int inputCount)
        {
            // Guards the input accessors against slots the action does not declare. For example,
            // SecondInput on a one-input action throws.
            if (InputCount < inputCount)
                throw new Exception("Inputs must be properly initialized");
        }

        /// True when the input dataset of the action exists.
        public bool IsInputValid => FirstInput != null && FirstInput.Dataset != null;

        /// The output of the action.
        public ModelMetaDataset FirstOutput => Output[0];

        /// True when the output of the action exists.
        public bool IsOutputValid => FirstOutput.Dataset != null;

        public virtual void InvalidateOutput()
        {
            // Clears everything a run produced: dataset, errors, warnings, lineage and timing.
            // State then reports NotCalculated.
            FirstOutput.Dataset = null;
            RunErrors = FSharpOption<Error[]>.None;
            RunWarnings = Array.Empty<Warning>();
            MetaColumns.Reset();
            Stopwatch.Reset();
        }

        /// Gets the errors that occurred during the calculation of this action.
        public Error[] GetErrors()
        {
            // Returns an empty array when there is no error list. FSharpOption None is represented
            // as null, so either test catches it. Otherwise only entries with IsError set are
            // returned, so warnings in RunErrors are left out.
            if (RunErrors == null || RunErrors == FSharpOption<Error[]>.None)
                return Array.Empty<Error>();
            return RunErrors.Value.Where(x => x.IsError).ToArray();
        }

        /// True when the output action caused errors of type UnrecoverableError or CausedByActionError.
        public bool HasErrors => GetErrors().Length != 0;

        /// Describes the state that the action is in (called after calculation started or when the has been a change).
        public ActionState State
        {
            get
            {
                // A valid output outranks recorded errors, so an action with both reports
                // CalculatedSuccess.
                if (IsOutputValid) return ActionState.CalculatedSuccess;
                if (HasErrors) return ActionState.CalculatedFailure;
                return ActionState.NotCalculated;
            }
        }

        /// Returns the class name of the action without the namespace qualifier.
        public string DisplayName => ContractsUtil.GetDisplayName(GetType());

        /// Display name of the action and name of its enclosing table.
        public string DisplayNameAndLocation
        {
            get
            {
                if (Table != null)
                    return $"\"{DisplayName}\" in table \"{Table.Name}\"";
                else
                    return "\"" + DisplayName + "\"";
            }
        }

        /// Detailed information for the operation performed by the action.
        public string LongDisplayName => string.IsNullOrEmpty(Description) ? DisplayName + " (description is missing)" : Description;

        /// This method is called right before the action is inserted in a table; its purpose is to initialize some action's properties 
        /// from the preceding action (e.g. that the input property is set from the last action of the enclosing table).
        public virtual void InitializeProperties(Table table)
        {
            // The second table is picked automatically only when the module has exactly two
            // tables. It is the one that is not the target table.
            if (InputCount == 2 && table.Group.Module.Tables.Count == 2)
            {
                SecondTable = table.Group.Module.Tables.SingleOrDefault(t => t != table);
            }

            var action = this as IActionWithInitializableColumn;
            // The column name is pre-filled only when the input is calculated and has exactly one
            // field.
            if (action != null && MetaDataset.IsCalculated(FirstInput) && FirstInput.Dataset.Fields.Length == 1)
                action.InitializeColumnName(FirstInput.Dataset.Fields[0].Name);
        }

        /// Specifies what conditions indicate that an action is not valid.
        public FSharpOption<Error[]> ValidateProperties()
        {
            var res = new ErrorCollection(Location.Of(this));
            ValidateProperties(res);
            ArePropertiesValid = res.IsSuccess;
            // None means valid. ArePropertiesValid is updated on every call, so it reflects the
            // most recent validation.
            return !ArePropertiesValid ? new FSharpOption<Error[]>(res.MakeArray()) : FSharpOption<Error[]>.None;
        }

        /// Specifies what conditions indicate that an action is not valid.
        public void ValidateProperties(ErrorCollection res)
        {
            // Only the first structural problem is reported, because the checks are chained. The
            // missing-module check comes first because SecondInput.Table and the
            // cyclical-dependency check need a placed action.
            if (Module == null)
                res.Add("The module of this action does not exist");
            else if (Input.Count < InputCount)
                res.Add("The action does not have all the inputs it needs");
            else if (Input.Count > InputCount)
                res.Add("The action has too many inputs; this could happen if an input action like DIR, XLS or SQLITE is added to a table other than the first one (it may have been happen"
                        + " if a table of a project is renamed); to fix the problem try to add action like DIR, XLS or SQLITE to end of each table");
            else if (SecondInput != null)
            {
                if (SecondInput.Table == null)
                    res.AddError(new MissingTableError(SecondTablePropertyDisplayName));
                else
                    ValidationUtil.ValidateCyclicalDependency(res, this, SecondInput.Table);
            }

            // Subclass checks run only when the base checks found nothing. They can therefore
            // assume the module exists and the input count matches.
            if (res.IsSuccess)
                ValidatePropertiesOverride(res);
        }

        /// Override this method to perform extra validation tests. No extra test are performed by default.
        protected virtual void ValidatePropertiesOverride(ErrorCollection res)
        {
        }

        /// True when the input is not the empty dataset (null).
        public bool IsFirstInputCalculated => MetaDataset.IsCalculated(FirstInput);

        /// True when the second input is not the empty dataset (null); valid for two-input actions only.
        public bool IsSecondInputCalculated
        {
            get
            {
                // Throws on actions with fewer than two inputs instead of returning false.
                CheckInputCount(2);
                return MetaDataset.IsCalculated(SecondInput);
            }
        }

        /// True when the action is the last one in its table.
        public bool IsLastInTable
        {
            get
            {
                // A missing table or an empty action list means the action is not last.
                if (Table == null || CollectionUtil.IsListNullOrEmpty(Table.Actions)) return false;
                var xs = Table.Actions;
                return xs[xs.Count - 1] == this;
            }
        }

        /// True when the action is the first one in its table.
        public bool IsFirstInTable =>
            Table != null && !CollectionUtil.IsListNullOrEmpty(Table.Actions) && Table.Actions[0] == this;

        public bool CanAutoRun
        {
            get
            {
                // An unedited action, or one with side effects, auto-runs only when it is skipped
                // and not disabled. Edited actions without side effects, and disabled ones, always
                // can.
                if ((!IsEdited || CausesSideEffects) && !IsDisabled)
                    return IsSkipped;
                return true;
            }
        }

        /// The enclosing project of the action.
        public Project Project => Table?.Group?.Project;

        /// The enclosing module of the action.
        public Module Module => Table?.Group?.Module;

        /// Indicated whether invoking the action has consequences besides data transformation; by default it is false.
        public virtual bool CausesSideEffects => false;

        /// The dataset and its metadata for the input of this action.
        public Tuple<Dataset, Field[], int> Properties
        {
            get
            {
                // Requires Input[0] to exist with a non-null dataset; otherwise this throws.
                var ds = Input[0].Dataset;
                return Tuple.Create(ds, ds.Fields, ds.Length);
            }
        }

        /// The dataset and its metadata for the second input of this action.
        public Tuple<Dataset, Field[], int> Properties2
        {
            get
            {
                // Requires a second input with a non-null dataset; otherwise this throws.
                var ds = Input[1].Dataset;
                return Tuple.Create(ds, ds.Fields, ds.Length);
            }
        }

        /// Specifies whether this action will be skipped because of a preceding skip action whose condition yields true.
        public bool IsSkipped
        {
            get
            {
                // Derive and sandbox actions are never skipped. An action outside a table is never
                // skipped either.
                if (Table == null || this is DeriveTableAction || this is SandboxAction)
                    return false;
                else if (Table.IsSkipped || (Table.SkippedAfter != null && Table.SkippedAfter != this && !Table.SkippedAfter.IsDisabled && !Table.SkippedAfter.IsSkipped && Table.Actions.FirstOrDefault(IsCurrentOrDisabled) == Table.SkippedAfter))
                    return true;
                else
                {
                    // An index below 1 means the action is first in its table or not in it, so no
                    // preceding skip action applies. Otherwise only the action directly before
                    // this one is checked.
                    int index = Table.Actions.IndexOf(this);
                    if (index < 1)
                        return false;
                    var cond = Table.Actions[index - 1] as SkipOnConditionAction;
                    return cond != null ? cond.ShouldSkipNext : false;
                }
            }
        }

        public bool IsDerived => this is DeriveTableAction;
        public bool IsIteration => this is IterateAction || this is IterateTableAction || this is IterateWebRequestAction || this is IterateProgramAction || this is RepeatAction;

        /// Gets the lineage information for the specified meta column.
        public Lineage GetLineage(MetaColumn metaColumn)
        {
            // A null meta column is rejected before the store is consulted.
            if (metaColumn == null) throw new ArgumentNullException("metaColumn");
            return MetaColumns.GetLineage(metaColumn);
        }

        // ##################################################################################################################
        //                            Methods for converting column references to columns objects and to set their lineages
        // ##################################################################################################################

        /// Creates a new meta column and field from the specified field and binds them into one object.
        public Field NewField(Field field) => NewField(field.Name, field.Column, field.MetaColumn.Note, field.MetaColumn.Width, null);

        /// Creates a new meta column and field from the specified field and binds them into one object; keeps the format of the field's meta column if it was previously set.
        public Field NewFieldWithFormat(Field field) =>
            NewField(field.Name, field.Column, field.MetaColumn.Note, field.MetaColumn.Width, field.MetaColumn.Format);

        /// Creates a field for the specified column and binds it to a meta column of the same name; a new meta column gets the specified format 
        /// or a suggested one, an existing one takes the specified format unless its format was set with higher priority.
        public Field NewField(string name, ColumnBase column, string note = null, int? width = null, ColumnFormat? format = null)
        {
            ArgumentNullException.ThrowIfNull(name);
            // The format rule depends on whether the meta column already existed. A new meta
            // column gets the given format as Specified, or else a suggested format. An existing
            // one is overwritten by a given format only when its origin is no higher than
            // Specified. One left at the default format after a suggestion gets a fresh
            // suggestion.
            var (metaColumn, existed) = MetaColumns.RequestNew(name);
            var field = new Field(name, column, metaColumn);
            if (!existed)
            {
                if (format.HasValue)
                {
                    metaColumn.Format = format.Value;
                    metaColumn.FormatOrigin = FormatOrigin.Action;
                }
                else
                {
                    metaColumn.Format = TypeDetector.SuggestNumberFormat(field);
                    metaColumn.FormatOrigin = FormatOrigin.Autodetected;
                }
            }
            else if (format.HasValue && metaColumn.FormatOrigin <= FormatOrigin.Action)
            {
                metaColumn.Format = format.Value;
                metaColumn.FormatOrigin = FormatOrigin.Action;
            }
            else if (metaColumn.FormatOrigin == FormatOrigin.Autodetected && metaColumn.Format == default(ColumnFormat))
            {
                metaColumn.Format = TypeDetector.SuggestNumberFormat(field);
                metaColumn.FormatOrigin = FormatOrigin.Autodetected;
            }
            // A null note keeps the existing note, so a note is never cleared here.
            if (note != null)
                metaColumn.Note = note;
            // Width is applied only while the meta column still has DEFAULT_WIDTH, so a width set
            // earlier wins over later calls.
            if (width.HasValue && metaColumn.Width == MetaColumn.DEFAULT_WIDTH)
                metaColumn.Width = width.Value;
            return field;
        }

        /// Creates new fields from the specfied array of fields; only the format of the first field will be respected if it is already set in its meta column 
        /// (all the fields will have the same lineage); this method is useful when creating arrays of fields from one column using patterns like "@C0" or "@C1:3"; in that case
        /// only the output of the first column (C0 or C1) will be respected and C2 and C3 will inherit its format and lineage (e.g. @C1:3 will inherit format from @C0).
        public Field[] NewFields(Field[] outputFields)
        {
            ArgumentNullException.ThrowIfNull(outputFields);
            // Each field goes through NewField(Field), which passes no format. Existing meta
            // columns keep their format and new ones get a suggested format.
            return Array.ConvertAll(outputFields, new Converter<Field, Field>(NewField));
        }

        /// Creates new fields from between the outer fields and the output fields; the format of the first field will be respected if it already set in its meta column 
        /// (all the fields will have the same lineage); this method is useful when creating a many-to-one column mapping
        public Field[] NewFieldsWithFormat(Field[] outputFields)
        {
            ArgumentNullException.ThrowIfNull(outputFields);
            return Array.ConvertAll(outputFields, new Converter<Field, Field>(NewFieldWithFormat));
        }

        /// Creates new fields from between the outer fields and the output fields; the format of the output fields will be just for the first field
        /// embedded within the output tuple, in the case where the boolean value of the tuple field is true.
        public Field[] NewFieldsWithFormatOverride((Field, bool)[] outputFields)
        {
            ArgumentNullException.ThrowIfNull(outputFields);
            var result = new Field[outputFields.Length];
            for (int i = 0; i < outputFields.Length; i++)
            {
                var (field, flag) = outputFields[i];
                // With the flag set, the field's current format is passed as Specified. Without
                // it, null is passed, so NewField keeps or suggests a format.
                ColumnFormat? format = !flag ? null : field.MetaColumn.Format;
                result[i] = NewField(field.Name, field.Column, field.MetaColumn.Note, field.MetaColumn.Width, format);
            }
            return result;
        }

        /// Creates an field that is not mapped to an existing meta column; useful for adding another dataset to the output that is 
        /// mapped to a data source and where the join column is not a part of the output
        public Field NewEmptyField(string name, int length = 0)
        {
            ArgumentNullException.ThrowIfNull(name);
            var metaColumn = MetaColumns.RequestNew(name).Item1;
            // The column holds length copies of Cell.Nothing; with the default of 0 it is empty.
            // The meta column's format is not set here.
            var column = new ConstantColumn(length, Cell.Nothing);
            return new Field(name, column, metaColumn);
        }

        /// Binds the column to a field together with the meta column of the field.
        public Field InvolvedField(string name, ColumnBase column, MetaColumn metaColumn)
        {
            MetaColumns.Involved(metaColumn);
            return new Field(name, column, metaColumn);
        }

        public Field InvolvedField(Field outputField)
        {
            ArgumentNullException.ThrowIfNull(outputField);
            MetaColumns.Involved(outputField.MetaColumn);
            return outputField;
        }

        public void InvolvedInputField(string name)
        {
            // Requires a calculated first input. The named field is looked up in its dataset and
            // its meta column marked involved.
            var inputField = FirstInput.Dataset.GetField(name);
            MetaColumns.Involved(inputField.MetaColumn);
        }

        public Field[] InvolvedFields(Field[] fields)
        {
            for (int i = 0; i < fields.Length; i++) MetaColumns.Involved(fields[i].MetaColumn);
            return fields;
        }

        public Field[] InvolvedFields(IEnumerable<string> names, Field[] allFields)
        {
            HashSet<string> nameSet;
            // A HashSet argument is used as is. Any other sequence is copied, and duplicate names
            // collapse.
            if (names is HashSet<string> h)
            {
                nameSet = h;
            }
            else
            {
                nameSet = new HashSet<string>();
                foreach (var n in names) nameSet.Add(n);
            }
            // Only fields whose names are in the set are marked involved. The array is returned
            // unchanged, and names with no matching field are ignored.
            for (int i = 0; i < allFields.Length; i++)
            {
                var f = allFields[i];
                if (nameSet.Contains(f.Name)) MetaColumns.Involved(f.MetaColumn);
            }
            return allFields;
        }

        // ##################################################################################################################
        //                                                        Collect names
        // ##################################################################################################################

        /// Collect the parameter names of this action. This is used for parameter validation.
        public virtual void CollectParameterNames()
        {
        }

        /// Collect the parameter names of this action. This is used for parameter validation.
        protected void CollectParameterNames(IEnumerable<string> names)
        {
            RefParameterNames.AddRange(names);
        }

        /// Collect the column names of this action.
        public virtual void CollectColumnNames()
        {
        }

        /// Collect the column names of this action that match the specified column name.
        protected void CollectColumnNames(string name)
        {
            if (name != null)
                RefColumnNames.Add(name);
        }

        /// Collect the column names of this action.
        protected void CollectColumnNames(IEnumerable<string> names)
        {
            if (names != null)
                RefColumnNames.AddRange(names);
        }

        // ##################################################################################################################
        // Persistence logic - reads / writes the concrete action from/to an XML-serializable representation of the module 
        // ##################################################################################################################

        /// This method is called after the entire project has been loaded and handles references when one action concerns another, e.g. the second input 
        /// of a sourcematch action that is a table.
        public virtual void ReadReferences()
        {
            // The table is looked up by name only when the saved flag says it existed, so a stale
            // name stays in SecondTableName unresolved.
            if (InputCount == 2 && SecondTableExists && Module != null)
                SecondTable = Module.FindTableByName(SecondTableName);
        }

        /// When overridden in a subclass of an action, this method reads action data from an XML element.
        public virtual void ReadOverride(XElement data)
        {
        }

        /// Reads action data from the specified XML element.
        public void Read(XElement data)
        {
            // Read defaults must match what Save omits. A missing disabled flag leaves
            // EnabledState unchanged. A missing table2Exists reads as true, a missing warningMode
            // as Show, and a missing autoStatus as false.
            Note = XmlUtil.GetXAttributeValue(data, "comment", true, false); // <= 11.0
            if (XmlUtil.GetXAttributeBoolValue(data, "disabled", false)) EnabledState = ActionEnabledState.Disabled;
            // Second-table attributes are read only for two-input actions; the table itself is
            // resolved later in ReadReferences.
            if (InputCount == 2)
            {
                SecondTableExists = XmlUtil.GetXAttributeBoolValue(data, "table2Exists", true);
                SecondTableName = XmlUtil.GetXAttributeValue(data, SecondTablePropertyName, true, false);
            }

            var metaColumnsData = data.Element(XmlNodeNames.META_COLUMNS);
            if (metaColumnsData != null)
                MetaColumns.Read(metaColumnsData);

            WarningMode = XmlUtil.GetXAttributeEnumValue<WarningMode>(data, "warningMode", Morph.CSContracts.WarningMode.Show);
            AutoStatus = XmlUtil.GetXAttributeBoolValue(data, "autoStatus", false);

            // ReadOverride runs after the base attributes and meta columns are in place, so
            // subclasses can use them.
            ReadOverride(data);

            // A freshly read action counts as edited, which affects CanAutoRun.
            IsEdited = true;
        }

        /// Saves action data to the specified XML element.
        public virtual XElement Save(string name)
        {
            var data = new XElement(XName.Get(name));
            if (InputCount == 2 && !string.IsNullOrEmpty(SecondTableName))
            {
                // SecondTableExists is recomputed at save time from whether SecondTable is
                // currently resolved.
                SecondTableExists = SecondTable != null;
                data.Add(XmlUtil.CreateAttribute(SecondTablePropertyName, SecondTableName),
                         XmlUtil.CreateAttribute("table2Exists", SecondTableExists));
            }

            XmlUtil.AddStringAttributeIfNotEmpty(data, "comment", Note, false); // <= 11.0
            // Only persistent disabling is written. Other disabled states are not saved and are
            // lost on reload.
            if (MorphUtil.IsPersistentlyDisabled(EnabledState))
                data.Add(XmlUtil.CreateAttribute("disabled", true));
            var metaColumnsData = MetaColumns.Save(XmlNodeNames.META_COLUMNS);
            if (metaColumnsData != null)
                data.Add(metaColumnsData);

            // WarningMode and AutoStatus are written only when they differ from the defaults Read
            // assumes, so a round trip keeps them.
            if (WarningMode != Morph.CSContracts.WarningMode.Show) data.Add(XmlUtil.CreateAttribute("warningMode", WarningMode));
            if (AutoStatus) data.Add(XmlUtil.CreateAttribute("autoStatus", AutoStatus));

            return data;
        }

        public ActionBase Copy()
        {
            // The copy is a save-and-read round trip keyed by the class name. Only what Save
            // writes and Read or ReadOverride reads is carried over, and inputs, outputs and run
            // results are not.
            var name = GetType().Name;
            var data = Save(name);
            var res = Create(name);
            res.Read(data);
            // The state id is reset on the copy only; this action keeps its own.
            if (res is IActionWithExternalState x)
                x.ResetStateId();
            return res;
        }

        /// Copy internal mutable state between ActionBase instances, needed when cloning a concrete action
        public T Clone<T>() where T : ActionBase, new()
        {
            // The new instance runs its constructor, so inputs, outputs and run results start
            // fresh. SecondTable is not copied, only its name. SecondTableExists records whether
            // the table was resolved at clone time, so ReadReferences can find it again.
            var res = new T();
            res.SecondTableName = SecondTableName;
            res.SecondTableExists = SecondTable != null;
            res.EnabledState = EnabledState;
            res.Note = Note;
            res.IsEdited = IsEdited;
            // The meta column store is cloned, not shared, so lineage changes on the clone do not
            // reach this action.
            res.MetaColumns = MetaColumns.Clone();
            res.WarningMode = WarningMode;
            res.AutoStatus = AutoStatus;
            res.ModificationState = ModificationState;
            return res;
        }

        public void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Error[] errors)
        {
            // The step is marked invalid, and each error message becomes its own paragraph after
            // the action name.
            step.IsValid = false;
            step.Description.AddText(DisplayName, null);
            foreach (var error in errors)
                step.AddParagraph(error.Message);
        }

        public void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Exception ex)
        {
            step.IsValid = false;
            var str = DisplayName + " failed and displayed the following error message:\n" + ex.Message;
            // The message becomes the description when the step has none yet; otherwise it is
            // added as a paragraph.
            if (CollectionUtil.IsListNullOrEmpty(step.Description.Items))
                step.Description.AddText(str, null);
            else
                step.AddParagraph(str);
        }

        public override string ToString() => DisplayNameAndLocation;

        /// Create an action from it's type name (without its namespace prefix).
        public static ActionBase Create(string typeName)
        {
            try
            {
                // The type is looked up by name in the assembly given by ACTIONS_NAMESPACE. The
                // created object must derive from ActionBase or the cast throws.
                var action = Activator.CreateInstance(ApplicationConstants.ACTIONS_NAMESPACE, LoggingServices.loggingFunctionSuffix + typeName).Unwrap();
                return (ActionBase)action;
            }
            catch (TypeLoadException ex)
            {
                throw new TypeLoadException("Cannot locate the action class with the name " + typeName + ", spelled as in the .metamorph configuration file, in the current set of loaded assemblies. Note that the class must be qualified with an action name spelled as in the config file, e.g. DeriveTableAction", ex.InnerException);
            }
        }

        /// <summary>
        /// Read by every constructor of an action that implements IActionWithDecimalSeparator.
        /// </summary>
        public static DecimalSeparator DefaultDecimalSeparator { get; set; }

        /// Internal convenient function to check if the given action is the current or if it is in a disabled chain of actions.
        private bool IsCurrentOrDisabled(ActionBase a)
        {
            return a == this || a == Table.SkippedAfter;
        }
    }
}
