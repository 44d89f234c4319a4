using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Base for every pipeline step: it holds the input and output datasets, the validation state,
    /// run errors and XML persistence.
    /// </summary>
    public abstract class TransformationBase : IXmlPersistable
    {
        #region Constructors

        /// <summary>
        /// Inputs start empty and only InputCount is recorded; outputs are created up front, one
        /// per output slot, each owned by this step.
        /// </summary>
        public TransformationBase(int inputCount, int outputCount)
        {
            this.Input = new Collection<MetaDataset>();
            this.InputCount = inputCount;

            this.Output = new Collection<MetaDataset>();
            // Loop runs from 1 to outputCount inclusive, so outputCount 1 yields exactly one
            // output; FirstOutput throws if outputCount is 0.
            for (int i = 1; i <= outputCount; i++)
            {
                this.Output.Add(new TransformationMetaDataset(this));
            }

            // None means the step has not run; State and GetErrors treat it as having no errors.
            this.RunErrors = FSharpOption<Error[]>.None;
            this.RefParameterNames = new List<string>();
            this.RefColumnNames = new List<string>();
            this.Note = string.Empty;
            IsEdited = false;
        }

        #endregion

        #region Member variables

        private ModelObject parent;
        private bool arePropertiesValid;
        private Collection<MetaDataset> input;
        private Collection<MetaDataset> output;
        private FSharpOption<Error[]> runErrors;
        private List<string> refParameterNames;
        private List<string> refColumnNames;
        private bool isVisited;
        private bool isDisabled;
        private int inputCount;
        private Table secondTable;
        private string secondTableName;
        private bool secondTableExists;
        private readonly InputOutputDescription inputOutputDescription;
        private string note;
        private bool isEdited;

        #endregion

        #region Public properties

        public abstract string Description { get; }
        public abstract void GenerateDocumentation(Step step, Appendices appendices);

        /// <summary>
        /// Gets or sets a reference to the parent ModelObject (like a Table, Chart, Map or JumpToTable), 
        /// containg this transformation. If this transformation is not yet added to any Model object
        /// the value is null.
        /// </summary>
        public ModelObject Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Indicates whether the properties (as specified by TransformationBase.Properties) are valid,
        /// such that no required field is empty and/or that the LIKE algebraic expression is valid.
        /// Knowing whether properties are valid is used to determine whether the Run method may be called.
        /// </summary>
        public bool ArePropertiesValid
        {
            get { return arePropertiesValid; }
            set { arePropertiesValid = value; }
        }

        /// <summary>
        /// Gets or sets the inputs of this transformation.
        /// 
        /// *NOT* user api see <see cref="FirstInput"/> or <see cref="SecondInput"/> instead
        /// </summary>
        public Collection<MetaDataset> Input // Intentionally, there is no protected set public accessor.
        {
            get { return input; }
            private set { input = value; }
        }

        /// <summary>
        /// Gets or sets the outputs of this transformation.
        /// 
        /// *NOT* user api see <see cref="FirstOutput"/> instead
        /// </summary>
        public Collection<MetaDataset> Output // Intentionally, there is no protected set public accessor.
        {
            get { return output; }
            private set { output = value; }
        }

        /// <summary>
        /// Gets or sets result from running the transformation
        /// </summary>
        public FSharpOption<Error[]> RunErrors
        {
            get { return runErrors; }
            set { runErrors = value; }
        }

        /// <summary>
        /// Gets or sets a list of parameter names referenced by this transformation
        /// </summary>
        public List<string> RefParameterNames
        {
            get { return refParameterNames; }
            set { refParameterNames = value; }
        }

        /// <summary>
        /// Gets or sets a list of column names referenced by this transformation
        /// </summary>
        public List<string> RefColumnNames
        {
            get { return refColumnNames; }
            set { refColumnNames = value; }
        }

        /// <summary>
        /// Indicates whether the transformation has been visited by the canvas
        /// </summary>
        public bool IsVisited
        {
            get { return isVisited; }
            set { isVisited = value; }
        }

        /// <summary>
        /// Indicates whether the transformation is disabled (= skipped during execution)
        /// </summary>
        public bool IsDisabled
        {
            get { return isDisabled; }
            set { isDisabled = value; }
        }

        /// <summary>
        /// Required number of inputs
        /// </summary>
        public int InputCount
        {
            get { return inputCount; }
            private set { inputCount = value; }
        }

        /// <summary>
        /// Sets/gets a second table which can be used by certain transformations.
        /// </summary>
        public virtual Table SecondTable
        {
            get { return secondTable; }
            set { secondTable = value; }
        }

        /// <summary>
        /// Sets/gets the name of a second table which is used by certain transformations.
        /// </summary>
        public virtual string SecondTableName
        {
            get { return secondTableName; }
            set { secondTableName = value; }
        }

        /// <summary>
        /// Sets/gets whether the second table actually exists, or if an empty input should be submitted into the second input socket.
        /// </summary>
        public bool SecondTableExists
        {
            get { return secondTableExists; }
            set { secondTableExists = value; }
        }

        /// <summary>
        /// Get Node to be used when serializing/deserializing
        /// </summary>
        public virtual string SecondTablePropertyName
        {
            get { return "LookupTableName"; }
        }

        /// <summary>
        /// Should be called when a table which this transformation uses as lookup table has been renamed.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="newName"></param>
        public virtual void HandleSecondTableRename(Table table, string newName) { }

        public virtual InputOutputDescription InputOutputDescription
        {
            get { return inputOutputDescription; }
        }

        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        public bool IsEdited
        {
            get { return isEdited; }
            set { isEdited = value; }
        }

        public virtual string ImageNameSuffix
        {
            get { return string.Empty; }
        }

        #endregion

        #region Public properties to simplify access to input/output collections

        /// <summary>
        /// Gets or sets the first input. If the transformation has not yet received any input
        /// then this is null.
        /// </summary>
        public MetaDataset FirstInput
        {
            get
            {
                return Input.Count > 0 ? Input[0] : null;
            }
            set
            {
                // Throws when this step takes no inputs at all.
                ValidateInputIndex(1);
                // Null removes slot 0, so a later second input shifts into first place.
                if (value == null)
                {
                    if (Input.Count > 0)
                    {
                        Input.RemoveAt(0);
                    }
                }
                else
                {
                    if (Input.Count == 0)
                    {
                        Input.Add(value);
                    }
                    else
                    {
                        // Replaces rather than inserts, so the list length stays the same.
                        Input.RemoveAt(0);
                        Input.Insert(0, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets the second input. Only valid for certain type of transformation (see InputCount).
        /// </summary>
        public MetaDataset SecondInput
        {
            get
            {
                return Input.Count > 1 ? Input[1] : null;
            }
            set
            {
                // Throws unless InputCount is at least 2.
                ValidateInputIndex(2);
                if (value == null)
                {
                    if (Input.Count > 1)
                    {
                        Input.RemoveAt(1);
                    }
                }
                else
                {
                    if (Input.Count < 2)
                    {
                        // Slot 0 is padded with null so the value lands at index 1; FirstInput is
                        // then null until it is set.
                        if (Input.Count == 0)
                        {
                            Input.Add(null);
                            Input.Add(value);
                        }
                        else // Input.Count == 1
                        {
                            Input.Add(value);
                        }
                    }
                    else
                    {

                        Input.RemoveAt(1);
                        Input.Insert(1, value);
                    }
                }
            }
        }

        private void ValidateInputIndex(int inputNumber)
        {
            if (InputCount < inputNumber)
            {
                // Raised whenever a step is asked for an input slot beyond InputCount.
                throw new Exception("Transformations only accepts the supplied number of input");
            }
        }

        public bool IsInputValid
        {
            get
            {
                return FirstInput != null &&
                    FirstInput.Dataset != null;
            }
        }

        public MetaDataset FirstOutput
        {
            get
            {
                return Output[0];
            }
        }

        public bool IsOutputValid
        {
            get
            {
                return FirstOutput.Dataset != null;
            }
        }

        public void InvalidateOutput()
        {
            FirstOutput.Dataset = null;
            RunErrors = FSharpOption<Error[]>.None;
        }

        public Error[] GetErrors()
        {
            // Both null and None mean no errors; the result is never null.
            if (RunErrors == null || RunErrors == FSharpOption<Error[]>.None)
            {
                return new Error[0];
            }
            // Info entries are left out, so a run that only produced info still counts as
            // error-free.
            return RunErrors.Value.Where(p => p.Type != ErrorType.Info).ToArray();
        }

        public bool HasErrors
        {
            get
            {
                return GetErrors().NotEmpty();
            }
        }

        public TransformationState State
        {
            get
            {
                // A present output takes priority over recorded errors.
                if (IsOutputValid)
                {
                    return TransformationState.CalculatedSuccess;
                }
                else if (GetErrors().Length > 0)
                {
                    return TransformationState.CalculatedFailure;
                }
                return TransformationState.NotCalculated;
            }
        }

        public Table Table
        {
            get { return Parent as Table; }
        }

        public string DisplayName
        {
            get { return ContractsUtil.GetDisplayName(this.GetType()); }
        }

        public string DisplayNameAndLocation
        {
            get
            {
                if (Parent == null)
                {
                    return string.Format("{0} (not in a table)", DisplayName);
                }
                return string.Format("{0} (step in '{1}')", DisplayName, Parent.Name);
            }
        }

        public string LongDisplayName
        {
            get
            {
                var description = Description;
                return !string.IsNullOrEmpty(description)
                           ? description
                           : DisplayName + " with no description";
            }
        }

        #endregion

        #region Public methods

        public virtual void InitializeProperties(Project proj, Table table)
        {
            // With exactly two tables, the other one is picked as lookup; if table is not among
            // them, SingleOrDefault throws.
            if (proj.Tables.Count == 2)
            {
                SecondTable =
                    proj.Tables.SingleOrDefault(t => t != table);
            }
        }

        public FSharpOption<Error[]> ValidateProperties(Project proj)
        {
            var res = new ErrorCollection(this);
            ValidateProperties(proj, res);
            // ArePropertiesValid is updated on every call as a side effect.
            ArePropertiesValid = res.IsSuccess;
            if (ArePropertiesValid)
            {
                return FSharpOption<Error[]>.None;
            }
            return new FSharpOption<Error[]>(res.MakeArray());
        }

        public void ValidateProperties(Project proj, ErrorCollection res)
        {
            // Count mismatches are reported first, and either one suppresses the subclass checks
            // below.
            if (Input.Count < InputCount)
            {
                res.Add("At least one input is required");
            }
            else if (Input.Count > InputCount)
            {
                res.Add("Invalid number of inputs");
            }
            else
            {
                // A second input with no table is reported as a missing table.
                if (SecondInput != null && SecondInput.Table == null)
                {
                    res.AddError(new MissingTableError(
                        "The right side of the transformation has zero rows."));
                }
            }
            // Subclass checks only run when the base checks have passed, so they can rely on the
            // input count being right.
            if (res.IsSuccess)
            {
                ValidatePropertiesOverride(proj, res);
            }
        }

        protected virtual void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
        }

        public bool IsFirstInputCalculated
        {
            get
            {
                return MetaDataset.IsCalculated(FirstInput);
            }
        }

        public bool IsSecondInputCalculated
        {
            get
            {
                // Throws for steps with fewer than two inputs instead of returning false.
                ValidateInputIndex(2);
                return MetaDataset.IsCalculated(SecondInput);
            }
        }

        public bool IsLastInTable
        {
            get
            {
                return Parent != null && !CollectionUtil.IsListNullOrEmpty(Parent.Transformations) &&
                       Parent.Transformations[Parent.Transformations.Count - 1] == this;
            }
        }

        public bool IsFirstInTable
        {
            get
            {
                return Parent != null && !CollectionUtil.IsListNullOrEmpty(Parent.Transformations) &&
                       Parent.Transformations[0] == this;
            }
        }

        public bool CanAutoRun
        {
            // Edited steps without side effects, or disabled ones, may run automatically; a step
            // with side effects needs an explicit run.
            get { return (IsEdited && !CausesSideEffects) || IsDisabled; }
        }

        public Project Project
        {
            get
            {
                return Parent != null && Parent.Tab != null ? Parent.Tab.Project : null;
            }
        }

        public virtual bool CausesSideEffects
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a tuple consisting of the Dataset, Fields and Length of the (first) input
        /// </summary>
        public Tuple<Dataset, Field[], int> Properties
        {
            get
            {
                // Throws when no input or no dataset is present; check IsInputValid first.
                var d = Input[0].Dataset;
                return Tuple.Create(d, d.Fields, d.Length);
            }
        }

        public Tuple<Dataset, Field[], int> Properties2
        {
            get
            {
                var d = Input[1].Dataset;
                return Tuple.Create(d, d.Fields, d.Length);
            }
        }

        public bool IsSkipped
        {
            get
            {
                // A derive-table step keeps running even when its table is skipped.
                return this.Table != null && !(this is DeriveTableTransformation) && this.Table.IsSkipped;
            }
        }

        public bool IsDerived
        {
            get
            {
                return this is DeriveTableTransformation || this is ChartTransformation;
            }
        }

        public bool IsIteration
        {
            get
            {
                return this is IterateTransformation || this is IterateTableTransformation || this is IterateProgramTransformation;
            }
        }

        #endregion

        #region Virtual methods to be overridden by concrete transformations

        public virtual void CollectParameterNames()
        {
        }

        protected void CollectParameterNames(IEnumerable<string> names)
        {
            RefParameterNames.AddRange(names);
        }

        public virtual void CollectColumnNames()
        {
        }

        protected void CollectColumnNames(string name)
        {
            if (name != null)
            {
                RefColumnNames.Add(name);
            }
        }

        protected void CollectColumnNames(IEnumerable<string> names)
        {
            if (names != null)
            {
                RefColumnNames.AddRange(names);
            }
        }

        #endregion

        #region Public methods to serialize/deserialize to/from XML.

        public virtual void ReadOverride(XElement data)
        {}

        public void Read(XElement data)
        {
            // Note and IsDisabled are read before ReadOverride so subclasses can see them.
            this.Note = XmlUtil.GetXAttributeValue(data, "Note", true, false);
            this.IsDisabled = XmlUtil.GetXAttributeBoolValue(data, "IsDisabled", false);
            // Only two-input steps store lookup-table data; the table itself is resolved later in
            // ReadReferences.
            if (InputCount == 2)
            {
                // By default SecondTableExists is assumed to be true, which reduces manual
                // editing of project xml files (to set SecondTableExists to false)
                SecondTableExists = XmlUtil.GetXAttributeBoolValue(data, "SecondTableExists", true);
                SecondTableName = XmlUtil.GetXAttributeValue(data, SecondTablePropertyName, true, false);
            }
            // CollectParameterNames comes after ReadOverride because it needs the subclass data;
            // Distinct then removes repeated names.
            ReadOverride(data);
            CollectParameterNames();
            RefParameterNames = RefParameterNames.Distinct().ToList();
            // A loaded step counts as edited, which makes CanAutoRun possible.
            IsEdited = true;
        }

        public virtual void ReadReferences(XElement data, Project proj)
        {
            if (InputCount == 2 && SecondTableExists)
            {
                // Resolves by key only after every table has been loaded; this is why references
                // are read in a second pass.
                this.SecondTable = proj.ModelObjects.FindTableByKey(SecondTableName);
            }
        }

        public virtual XElement Save(string name)
        {
            var node = new XElement(name);
            if (InputCount == 2 && !String.IsNullOrEmpty(SecondTableName))
            {
                // Saving refreshes SecondTableExists, so a lookup table that has been removed is
                // saved as false.
                SecondTableExists = SecondTable != null;
                node.Add(new XAttribute(SecondTablePropertyName, SecondTableName),
                    new XAttribute("SecondTableExists", SecondTableExists));
            }
            node.AddStringAttributeIfNotEmpty("Note", Note, false);
            // The attribute is written only when true; Read defaults it to false.
            if (IsDisabled)
            {
                node.Add(new XAttribute("IsDisabled", IsDisabled));
            }
            return node;
        }

        /// <summary>
        /// Creates a copy of this transformation by serializing (using TransformationBase.Save) this transformation 
        /// and then creating a new transformation and subsequentially reading the data (using TransformationBase.Read).
        /// This method is (primary) to be used for cloning transformations that should be pasted into another table. 
        /// It will else be necessary to take care of ModelObject.ReadReferences, as this method cannot be called with 
        /// arguments that is necessary to complete the cloning.
        /// </summary>
        /// <returns></returns>
        public TransformationBase Copy()
        {
            string name = this.GetType().Name;
            XElement data = this.Save(name);
            // The element name doubles as the type name, so Create can instantiate the same class.
            TransformationBase clone = TransformationBase.Create(name);
            // References are not read, so the clone's SecondTable stays unset until ReadReferences
            // is called.
            clone.Read(data);
            return clone;
        }

        public void GenerateDocumentation(Step step, Error[] errors)
        {
            step.IsValid = false;
            step.Description.AddText(DisplayName);
            foreach (var error in errors)
            {
                step.AddParagraph(error.Message);
            }
        }

        public void GenerateDocumentation(Step step, Exception ex)
        {
            step.IsValid = false;
            step.Description.AddText(DisplayName);
            step.AddParagraph(ex.Message);
        }

        public override string ToString()
        {
            return DisplayNameAndLocation;;
        }

        public static TransformationBase Create(string typeName)
        {
            // Looks the type up by name in the TransformationLogic assembly; renaming a class
            // breaks loading of saved files.
            return (TransformationBase)Activator.CreateInstance("TransformationLogic",
                "TransformationLogic.Transformations." + typeName).Unwrap();
        }

  
        #endregion
    }
}
