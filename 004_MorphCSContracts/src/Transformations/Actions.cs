/*
 * Defines the shared base for pipeline actions and the ordered collection that chains them
 * together. Each ActionBase owns the output MetaDatasets it creates in its constructor, and it
 * holds input slots that point at other actions' outputs. ActionCollection rewires those slots on
 * every insert and remove, so that each action's first input is the first output of the action
 * before it. Validation runs the common input-count checks before a subclass hook, and the result
 * sets ArePropertiesValid, which descriptions depend on. Persistence has two phases: Read restores
 * attributes and parameter names, then ReadReferences resolves the second table by key once the
 * project's tables exist. Copy reuses this XML round-trip.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary> Represents the base for all actions.</summary>
    public abstract class ActionBase : IXmlPersistable
    {
        /// <summary> Gets the description. This must be overriden by all actions.</summary>
        public abstract string Description { get; }

        /// <summary>
        /// inputCount is only recorded here; input slots are filled later through FirstInput and
        /// SecondInput. One ActionMetaDataset is created per output, each linked back to this
        /// action, so base(1, 1) gives a single empty output that FirstOutput returns.
        /// </summary>
        public ActionBase(int inputCount, int outputCount)
        {
            InputCount = inputCount;
            Output = new Collection<MetaDataset>();
            for (int i = 1; i <= outputCount; i++)
                Output.Add(new ActionMetaDataset(this));
        }

        private ModelObject _parent;
        public ModelObject Parent { get { return _parent; } set { _parent = value; } }

        private bool _arePropertiesValid;
        public bool ArePropertiesValid { get { return _arePropertiesValid; } set { _arePropertiesValid = value; } }

        private Collection<MetaDataset> _input = new Collection<MetaDataset>();
        public Collection<MetaDataset> Input
        {
            get { return _input; }
            private set { _input = value; }
        }

        private Collection<MetaDataset> _output;
        public Collection<MetaDataset> Output
        {
            get { return _output; }
            private set { _output = value; }
        }

        /// <summary>
        /// None means no run result yet, and GetErrors and State then treat the action as having no
        /// errors.
        /// </summary>
        private FSharpOption<Error[]> _runErrors = FSharpOption<Error[]>.None;
        public FSharpOption<Error[]> RunErrors
        {
            get { return _runErrors; }
            set { _runErrors = value; }
        }

        /// <summary> The names of the global parameters referred by this action. This is
        /// used when checking if global parameters are in use, so that they can't be removed.</summary>
        private List<string> _refParameterNames = new List<string>();
        /// <summary>
        /// Filled by CollectParameterNames overrides during Read, and de-duplicated there
        /// afterwards.
        /// </summary>
        public List<string> RefParameterNames
        {
            get { return _refParameterNames; }
            set { _refParameterNames = value; }
        }

        /// <summary> The names of the columns referred by this action. This is used when
        /// calculating pass-through columns.</summary>
        private List<string> _refColumnNames = new List<string>();
        /// <summary>
        /// Filled only by CollectColumnNames overrides; nothing in this class clears it.
        /// </summary>
        public List<string> RefColumnNames
        {
            get { return _refColumnNames; }
            set { _refColumnNames = value; }
        }

        private bool _isVisited;
        /// <summary> Indicates if the action has been visited, when traversing the action graph.</summary>
        public bool IsVisited
        {
            get { return _isVisited; }
            set { _isVisited = value; }
        }

        private bool _isDisabled;
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set { _isDisabled = value; }
        }

        private int _inputCount;
        public int InputCount
        {
            get { return _inputCount; }
            private set { _inputCount = value; }
        }

        /// <summary> Gets or sets the secondary table being used as part of the action.</summary>
        public virtual Table SecondTable { get; set; }
        public virtual string SecondTableName { get; set; }
        public bool SecondTableExists { get; set; }
        public virtual string SecondTablePropertyName { get { return "Table"; } }

        public virtual void HandleSecondTableRename(Table table, string newName) { }

        private readonly InputOutputDescription _inputOutputDescription;
        public virtual InputOutputDescription InputOutputDescription { get { return _inputOutputDescription; } }

        private string _note = string.Empty;
        public string Note { get { return _note; } set { _note = value; } }

        public bool IsEdited { get; set; }

        public virtual string ImageNameSuffix
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The setter throws through EnsureInputSize when the action takes no input. Assigning null
        /// removes slot 0, which shifts an existing second input down to index 0. Replacing a value
        /// is done by removing and then inserting at 0, so any second input stays at index 1.
        /// </summary>
        public MetaDataset FirstInput
        {
            get { return Input.Count > 0 ? Input[0] : null; }
            set
            {
                EnsureInputSize(1);
                if (value == null)
                {
                    if (this.Input.Count > 0)
                        this.Input.RemoveAt(0);
                }
                else if (this.Input.Count == 0)
                    this.Input.Add(value);
                else
                {
                    this.Input.RemoveAt(0);
                    this.Input.Insert(0, value);
                }
            }
        }

        /// <summary>
        /// Setting this on an empty list pads slot 0 with null, so the value still lands at index
        /// 1: Count 0 gives [null, value]. Null removes index 1 only when it exists. The getter
        /// returns null instead of throwing when fewer than two inputs are connected.
        /// </summary>
        public MetaDataset SecondInput
        {
            get { return Input.Count > 1 ? Input[1] : null; }
            set
            {
                EnsureInputSize(2);
                if (value == null)
                {
                    if (Input.Count > 1)
                        Input.RemoveAt(1);
                }
                else if (Input.Count == 0)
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
        }

        /// <summary>
        /// Guards both input setters and IsSecondInputCalculated by comparing the requested slot
        /// count with the declared InputCount.
        /// </summary>
        private void EnsureInputSize(int size)
        {
            if (InputCount < size)
                throw new Exception("You can't set the second input on an action that only has one input");
        }

        /// <summary>
        /// Requires both a connected first slot and a dataset on that slot.
        /// </summary>
        public bool IsInputValid { get { return FirstInput != null && FirstInput.Dataset != null; } }

        /// <summary>
        /// Indexes Output[0] directly, so it needs at least one output to have been created in the
        /// constructor.
        /// </summary>
        public MetaDataset FirstOutput { get { return Output[0]; } }

        public bool IsOutputValid { get { return FirstOutput.Dataset != null; } }

        /// <summary>
        /// Clears the computed dataset and the run errors together, so State falls back to
        /// NotCalculated.
        /// </summary>
        public void InvalidateOutput()
        {
            FirstOutput.Dataset = null;
            RunErrors = FSharpOption<Error[]>.None;
        }

        /// <summary>
        /// ActionHasErrorsError entries are filtered out, so HasErrors and State count only the
        /// errors this action itself reported.
        /// </summary>
        public Error[] GetErrors()
        {
            if (RunErrors == null || RunErrors == FSharpOption<Error[]>.None)
                return new Error[0]; // happens when writing new actions
            else
                return RunErrors.Value.Where(x => !(x is ActionHasErrorsError)).ToArray();
        }

        public bool HasErrors
        {
            get { return GetErrors().NotEmpty(); }
        }

        /// <summary>
        /// A valid output takes priority: if a dataset exists, the state is success even when run
        /// errors are still recorded.
        /// </summary>
        public TransformationState State
        {
            get
            {
                if (IsOutputValid)
                    return TransformationState.CalculatedSuccess;
                else if (GetErrors().Length > 0)
                    return TransformationState.CalculatedFailure;
                else
                    return TransformationState.NotCalculated;
            }
        }

        public Table Table { get { return Parent as Table; } }

        public string DisplayName { get { return ContractsUtil.GetDisplayName(this.GetType()); } }
        /// <summary>
        /// Gives, for example, "&lt;Name in TableName&gt;", or "&lt;Name&gt;" when the action has
        /// no parent.
        /// </summary>
        public string DisplayNameAndLocation
        {
            get
            {
                if (Parent == null)
                    return "<" + DisplayName + ">";
                else
                    return "<" + DisplayName + " in " + Parent.Name + ">";
            }
        }

        /// <summary>
        /// Falls back when a subclass's Description returns null or empty. AddColumnsTransformation
        /// does this while its properties are invalid.
        /// </summary>
        public string LongDisplayName
        {
            get
            {
                string description = Description;
                if (!string.IsNullOrEmpty(description))
                    return description;
                else
                    return DisplayName + " does nothing";
            }
        }

        /// <summary>
        /// Preselects the other table only when the project has exactly two tables; otherwise
        /// SecondTable keeps its value.
        /// </summary>
        public virtual void InitializeProperties(Project proj, Table table)
        {
            // If there are exactly two tables - find the second one.
            if (proj.Tables.Count == 2)
                this.SecondTable = proj.Tables.SingleOrDefault(t => t != table);
        }

        /// <summary>
        /// Validates that the action has valid properties.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <returns>If the properties are valid None is returned. Otherwise a collection of validation errors is returned.</returns>
        public FSharpOption<Error[]> ValidateProperties(Project proj)
        {
            var res = new ErrorCollection(this);

            this.ValidateProperties(proj, res);

            // Cached so that Description overrides can decide whether to describe the action or
            // return null.
            this.ArePropertiesValid = res.IsSuccess;

            if (this.ArePropertiesValid)
                return FSharpOption<Error[]>.None;
            else
                return new FSharpOption<Error[]>(res.MakeArray());
        }

        /// <summary>
        /// The input-count checks are exclusive and are tried in order. A connected second input
        /// whose Table is null is reported as a MissingTableError. The subclass hook runs only when
        /// these checks pass, so overrides can assume the correct number of inputs.
        /// </summary>
        public void ValidateProperties(Project proj, ErrorCollection res)
        {
            if (this.Input.Count < InputCount)
                res.Add("You need to connect input before this action can run");
            else if (this.Input.Count > InputCount)
                res.Add("There are too many inputs connected to the action");
            else if (this.SecondInput != null && this.SecondInput.Table == null)
                res.AddError(new MissingTableError("The action has a reference to a missing second input table.", null));

            if (res.IsSuccess)
                this.ValidatePropertiesOverride(proj, res);
        }

        /// <summary> Performs additional validation in a non-static context.
        /// The action will have a valid number of inputs when this is called.</summary>
        protected virtual void ValidatePropertiesOverride(Project proj, ErrorCollection res) { }

        public bool IsFirstInputCalculated { get { return MetaDataset.IsCalculated(this.FirstInput); } }
        public bool IsSecondInputCalculated
        {
            get
            {
                // Throws for single-input actions before the second slot is read.
                EnsureInputSize(2);
                return MetaDataset.IsCalculated(this.SecondInput);
            }
        }

        /// <summary> Gets a value indicating whether the action last one in the table.</summary>
        public bool IsLastInTable
        {
            get
            {
                // Compares references with the last element of the parent's action list; an action
                // without a parent, or with an empty list, is never last.
                return this.Parent != null &&
                    !CollectionUtil.IsListNullOrEmpty(this.Parent.Actions) &&
                    this.Parent.Actions[this.Parent.Actions.Count - 1] == this;
            }
        }
        /// <summary> Gets a value indicating whether the action is the first in its table.</summary>
        public bool IsFirstInTable
        {
            get
            {
                return this.Parent != null &&
                    !CollectionUtil.IsListNullOrEmpty(this.Parent.Actions) &&
                    this.Parent.Actions[0] == this;
            }
        }

        public bool CanAutoRun
        {
            get
            {
                // && binds tighter than ||, so this reads (IsEdited && !CausesSideEffects) ||
                // IsDisabled.
                return this.IsEdited && !this.CausesSideEffects ||
                    this.IsDisabled; // A disabled action might be changed to become enabled, and automatically run.
            }
        }

        /// <summary> The project this action belongs to, or null if it has not parent.</summary>
        public Project Project
        {
            get
            {
                if (Parent != null && Parent.Tab != null)
                    return Parent.Tab.Project;
                else
                    return null;
            }
        }

        /// <summary> Override this in actions that affects files, so that the program knows when an 
        /// automatic run will cause side effects.</summary>
        public virtual bool CausesSideEffects { get { return false; } }

        /// <summary> Gets the properties of the first input.</summary>
        public Tuple<Dataset, Field[], int> Properties
        {
            get
            {
                // No null checks: this needs a connected first input that carries a dataset.
                // Properties2 needs the same for the second input.
                var ds = Input[0].Dataset;
                return new Tuple<Dataset, Field[], int>(ds, ds.Fields, ds.Length);
            }
        }

        /// <summary> Gets the properties of the second input.</summary>
        public Tuple<Dataset, Field[], int> Properties2
        {
            get
            {
                var ds = Input[1].Dataset;
                return new Tuple<Dataset, Field[], int>(ds, ds.Fields, ds.Length);
            }
        }

        /// <summary>
        /// Derived-table and sandbox transformations are never reported as skipped, even when their
        /// table is skipped.
        /// </summary>
        public bool IsSkipped { get { return this.Table != null && !(this is DeriveTableTransformation) && !(this is SandboxTransformation) && this.Table.IsSkipped; } }

        public bool IsDerived { get { return this is DeriveTableTransformation || this is ChartTransformation; } }
        public bool IsIteration { get { return this is IterateTransformation || this is IterateTableTransformation || this is IterateProgramTransformation; } }

        public virtual void CollectParameterNames() { }
        /// <summary>
        /// Appends without de-duplicating; Read applies Distinct after calling
        /// CollectParameterNames.
        /// </summary>
        protected void CollectParameterNames(IEnumerable<string> names)
        {
            RefParameterNames.AddRange(names);
        }

        public virtual void CollectColumnNames() { }
        /// <summary>
        /// Null names are ignored, so expression-free or unnamed entries add nothing.
        /// </summary>
        protected void CollectColumnNames(string name)
        {
            if (name != null)
                RefColumnNames.Add(name);
        }
        protected void CollectColumnNames(IEnumerable<string> names)
        {
            if (names != null)
                RefColumnNames.AddRange(names);
        }

        public virtual void ReadOverride(XElement data) { }

        /// <summary>
        /// The order matters. Base attributes and, for two-input actions, the second-table name are
        /// read first (HasSecondInput defaults to true when absent). Then ReadOverride loads
        /// subclass state, and only after that can CollectParameterNames see it. Setting IsEdited
        /// lets CanAutoRun allow a run.
        /// </summary>
        public void Read(XElement data)
        {
            this.Note = XmlUtil.GetXAttributeValue(data, "Note", true, false);
            this.IsDisabled = XmlUtil.GetXAttributeBoolValue(data, "IsDisabled", false);

            if (this.InputCount == 2)
            {
                this.SecondTableExists = XmlUtil.GetXAttributeBoolValue(data, "HasSecondInput", true);
                this.SecondTableName = XmlUtil.GetXAttributeValue(data, SecondTablePropertyName, true, false);
            }

            this.ReadOverride(data);
            this.CollectParameterNames();

            this.RefParameterNames = this.RefParameterNames.Distinct().ToList();
            this.IsEdited = true;
        }

        /// <summary>
        /// Called after every table has been read, so the key lookup can find tables that appear
        /// later in the file.
        /// </summary>
        public virtual void ReadReferences(XElement data, Project proj)
        {
            if (InputCount == 2)
                if (this.SecondTableExists)
                    this.SecondTable = proj.ModelObjects.FindTableByKey(this.SecondTableName);
        }

        /// <summary>
        /// SecondTableExists is recomputed from the live SecondTable, so after that table is
        /// removed the name is still saved while HasSecondInput becomes false. Note and IsDisabled
        /// are written only when they differ from their defaults.
        /// </summary>
        public virtual XElement Save(string name)
        {
            XElement res = new XElement(name);

            if (InputCount == 2 && !string.IsNullOrEmpty(this.SecondTableName))
            {
                this.SecondTableExists = this.SecondTable != null;

                res.Add(
                    new XAttribute(SecondTablePropertyName, SecondTableName),
                    new XAttribute("HasSecondInput", this.SecondTableExists));
            }

            XmlUtil.AddStringAttributeIfNotEmpty(res, "Note", Note, false);
            if (IsDisabled)
                res.Add(new XAttribute("IsDisabled", IsDisabled));

            return res;
        }

        /// <summary> Creates a copy of the current action. References to tables are mapped as best as possible,
        /// e.g. if you copy an action that refers to the first table to an item in a struct, the new action
        /// will point to the copy of the table in the struct.</summary>
        public ActionBase Copy(Project proj)
        {
            // The element is named after the type's short name, which Create uses to instantiate
            // the same type.
            string actionName = this.GetType().Name;
            XElement data = this.Save(actionName);

            ActionBase res = ActionBase.Create(actionName);
            res.Read(data);
            // References are resolved against proj, which can map the saved table key to a
            // different table than the one the source action pointed to.
            res.ReadReferences(data, proj);

            return res;
        }

        /// <summary>
        /// Marks the step invalid and adds each error message as a separate paragraph after the
        /// display name.
        /// </summary>
        public void GenerateDocumentation(Step step, Error[] errors)
        {
            step.IsValid = false;

            step.Description.AddText(this.DisplayName);
            foreach (var error in errors)
                step.AddParagraph(error.Message);
        }

        public void GenerateDocumentation(Step step, Exception ex)
        {
            step.IsValid = false;
            step.Description.AddText(this.DisplayName);
            step.AddParagraph(ex.Message);
        }

        public abstract void GenerateDocumentation(Step step, Appendices appendices);

        public override string ToString()
        {
            return DisplayNameAndLocation;
        }

        public static ActionBase Create(string typeName)
        {
            try
            {
                // Creates the instance by name from the assembly "Transformations", so typeName
                // must be a class in the namespace Morph.CSContracts.Transformations with a public
                // parameterless constructor. A TypeLoadException is rethrown with the type name in
                // its message and the original's inner exception.
                var handle = Activator.CreateInstance("Transformations", "Morph.CSContracts.Transformations." + typeName);
                return (ActionBase)handle.Unwrap();
            }
            catch (TypeLoadException ex)
            {
                throw new TypeLoadException("Could not load type: " + typeName + ".", ex.InnerException);
            }
        }
    }

    /// <summary> A collection of actions and an owner object</summary>
    public class ActionCollection : Collection<ActionBase>, IXmlPersistable
    {
        #region IXmlPersistable Members

        private ModelObject _parent;
        public ModelObject Parent { get { return _parent; } set { _parent = value; } }

        /// <summary>
        /// Parent is also assigned to every action that InsertItem adds.
        /// </summary>
        public ActionCollection(ModelObject parent)
        {
            Parent = parent;
        }
        #endregion

        public void AddRange(IEnumerable<ActionBase> items)
        {
            foreach (var item in items)
                this.Add(item);
        }

        /// <summary>
        /// Increments index after each insert so the items keep their given order; each Insert goes
        /// through InsertItem and rewires the links.
        /// </summary>
        public void InsertRange(int index, IEnumerable<ActionBase> items)
        {
            foreach (var item in items)
            {
                this.Insert(index, item);
                index++;
            }
        }

        /// <summary>
        /// Runs before the base insert, so this[index] is still the action currently at that
        /// position. For example, inserting X at 1 into [A, B] sets X's first input to A's output
        /// and B's first input to X's output.
        /// </summary>
        protected override void InsertItem(int index, ActionBase item)
        {
            item.Parent = Parent;

            if (index == 0)
            {
                // Inserting as first
                if (item.InputCount >= 1 && !(item is DeriveTableTransformation))
                    item.FirstInput = ActionMetaDataset.Empty();

                if (this.Count > 0) // if it is not the only thing in the collection
                {
                    ActionBase next = this[0];
                    if (next.InputCount >= 1)
                        next.FirstInput = item.FirstOutput;
                }
            }
            else if (index == Count)
            {
                // Inserting as last
                if (item.InputCount >= 1)
                    item.FirstInput = this[Count - 1].FirstOutput;
            }
            else
            {
                // Inserting in the middle
                if (item.InputCount >= 1)
                    item.FirstInput = this[index - 1].FirstOutput;
                if (this[index].InputCount >= 1)
                    this[index].FirstInput = item.FirstOutput;
            }

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removing the first action gives its successor an empty input, and removing a middle
        /// action connects its two neighbours. Removing the last action, or the only one, needs no
        /// rewiring.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (index == 0 && index < this.Count - 1)
            {
                ActionBase action = this[index + 1];
                if (action.InputCount > 0)
                    action.FirstInput = ActionMetaDataset.Empty();
            }
            else if (index < this.Count - 1)
            {
                ActionBase left = this[index - 1];
                ActionBase right = this[index + 1];
                if (right.InputCount > 0)
                    right.FirstInput = left.FirstOutput;
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Each child element's name selects the action type. Add goes through InsertItem at the
        /// end, so the actions are chained in file order.
        /// </summary>
        public void Read(XElement data)
        {
            foreach (var action in data.Elements())
            {
                ActionBase item = ActionBase.Create(action.Name.ToString());
                item.Read(action);
                this.Add(item);
            }
        }
        /// <summary>
        /// Pairs child element i with action i, so it relies on Read having added the actions in
        /// the same element order.
        /// </summary>
        public void ReadReferences(XElement data, Project proj)
        {
            int index = 0;
            foreach (var action in data.Elements())
                this[index++].ReadReferences(action, proj);
        }

        /// <summary>
        /// Each action is saved under its type's short name, which Read passes back to
        /// ActionBase.Create.
        /// </summary>
        public XElement Save(string name)
        {
            var res = new XElement(name);
            foreach (var item in this)
                res.Add(item.Save(item.GetType().Name));
            return res;
        }
    }
}
