using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Abstract base class for all tasformations.
    /// </summary>
    public abstract class TransformationBase : IXmlPersistable
    {
        /// <summary>
        /// Initializes the input and output collections of a transformation.
        /// </summary>
        /// <param name="inputCount">Number of input datasets the transformation expects.</param>
        /// <param name="outputCount">Number of output datasets the transformation produces.</param>
        public TransformationBase(int inputCount, int outputCount)
        {
            // Input starts empty even when inputCount is positive; FirstInput and SecondInput or
            // the owning collection fill it later.
            this.Input = new Collection<MetaDataset>();
            this.InputCount = inputCount;
            this.Output = new Collection<MetaDataset>();
            // One output meta dataset per declared output, each pointing back at this step;
            // FirstOutput assumes at least one.
            for (int i = 1; i <= outputCount; i++)
                this.Output.Add(new TransformationMetaDataset(this));
            this.RunErrors = FSharpOption<Error[]>.None;
            this.RefParameterNames = new List<string>();
            this.RefColumnNames = new List<string>();
            this.Note = string.Empty;
            this.IsEdited = false;
        }

        #region Properties

        /// <summary>
        /// Parent object of this transformation.
        /// </summary>
        public ModelObject Parent { get; set; }

        /// <summary>
        /// Flag value which determines if the transformation's properties are valid.
        /// </summary>
        public bool ArePropertiesValid { get; set; }

        /// <summary>
        /// Collection of input datasets that the transformation will process.
        /// </summary>
        public Collection<MetaDataset> Input { get; private set; }

        /// <summary>
        /// Gets the input dataset count.
        /// </summary>
        public int InputCount { get; private set; }

        /// <summary>
        /// Collection of output datasets that the transformation produces.
        /// </summary>
        public Collection<MetaDataset> Output { get; private set; }

        /// <summary>
        /// Collections of errors happened during the last call to run the transformation.
        /// </summary>
        public FSharpOption<Error[]> RunErrors { get; set; }

        /// <summary>
        /// Collection of parameters referenced in the XML property of a Numreric object.
        /// </summary>
        public List<String> RefParameterNames { get; set; }

        /// <summary>
        /// Collection of columns referenced in the XML property of a Numreric object.
        /// </summary>
        public List<String> RefColumnNames { get; set; }

        /// <summary>
        /// Flags a transformation as visited during sorting for calculation.
        /// </summary>
        public bool IsVisited { get; set; }

        /// <summary>
        /// Could return an existing table other than owner transformation.Table.
        /// </summary>
        public virtual Table SecondTable { get; set; }
        public virtual string SecondTableName { get; set; }

        public virtual void HandleSecondTableRename(Table table, String newName)
        {
        }

        public string Note { get; set; }

        /// <summary>
        /// Flags if a transformation has been edited by user and we can yield different output
        /// </summary>
        public bool IsEdited { get; set; }
        #endregion

        public MetaDataset FirstInput
        {
            get
            {
                if (Input.Count > 0)
                    return Input[0];
                else
                    return null;
            }
            set
            {
                // Throws when this step accepts no input, so start steps cannot be chained.
                CheckInputCount(1);

                if (value == null)
                {
                    if (Input.Count > 0)
                        Input.RemoveAt(0);
                }
                else
                {
                    if (Input.Count == 0)
                        Input.Add(value);
                    else
                    {
                        // Replaces slot 0 in place so that any second input stays at index 1.
                        Input.RemoveAt(0);
                        Input.Insert(0, value);
                    }
                }
            }
        }

        public MetaDataset SecondInput
        {
            get
            {
                if (Input.Count > 1)
                    return Input[1];
                else
                    return null;
            }
            set
            {
                CheckInputCount(2);

                if (value == null)
                {
                    if (Input.Count > 1)
                        Input.RemoveAt(1);
                }
                else
                {
                    // Slot 0 is padded with null so the second input always sits at index 1.
                    if (Input.Count == 0)
                    {
                        Input.Add(null);
                        Input.Add(value);
                    }
                    else if (Input.Count == 1)
                        Input.Add(value);
                    else
                    {
                        Input.RemoveAt(1);
                        Input.Insert(1, value);
                    }
                }
            }
        }

        /// <summary>
        /// Throws if the transformation accepts fewer inputs than required.
        /// </summary>
        private void CheckInputCount(int requiredCount)
        {
            // Compares with the declared count, not with how many inputs are currently set.
            if (InputCount < requiredCount)
                throw new Exception("Insufficient input count.");
        }

        /// <summary>
        /// Gets flag if the first input dataset was loaded.
        /// </summary>
        public bool IsInputValid
        {
            get
            {
                // Only the first input is checked; the second input is ignored here.
                return this.FirstInput != null && this.FirstInput.Dataset != null;
            }
        }

        /// <summary>
        /// Gets the Transformation's OutputDataset
        /// </summary>
        public MetaDataset FirstOutput
        {
            // Throws if the step was built with zero outputs.
            get { return Output[0]; }
        }

        /// <summary>
        /// Gets flag if the OutputDataset was loaded.
        /// </summary>
        public bool IsOutputValid
        {
            get { return FirstOutput.Dataset != null; }
        }

        public void InvalidateOutput()
        {
            // Clears both the result and the previous run errors, so State returns to
            // NotCalculated.
            FirstOutput.Dataset = null;
            RunErrors = FSharpOption<Error[]>.None;
        }

        public Error[] GetErrors()
        {
            // Warnings are dropped; only real errors count toward HasErrors and State.
            if (RunErrors == FSharpOption<Error[]>.None)
                return new Error[0];
            else
                return
                (
                    from e in RunErrors.Value
                    where !e.IsWarning
                    select e
                ).ToArray();
        }

        public bool HasErrors
        {
            get
            {
                return Util.HasItems(GetErrors());
            }
        }

        public TransformationState State
        {
            get
            {
                // A present output wins over stored errors, so a step with both reports success.
                if (IsOutputValid)
                    return TransformationState.CalculatedSuccess;
                else if (GetErrors().Length > 0)
                    return TransformationState.CalculatedFailure;
                else
                    return TransformationState.NotCalculated;
            }
        }

        public Table Table { get { return Parent as Table; } }

        public abstract String Description { get; }

        public String DisplayName
        {
            get
            {
                return Morph.CSContracts.ContractsUtil.GetDisplayName(this.GetType());
            }
        }

        public String DisplayNameAndLocation
        {
            get
            {
                String name = DisplayName;
                if (Parent != null)
                    name += " in " + Parent.Name;
                return name;
            }
        }

        public String LongDisplayName
        {
            get
            {
                String description = this.Description;
                if (!String.IsNullOrEmpty(description))
                    return description;
                return this.DisplayName + " (incomplete)";
            }
        }

        public virtual void InitializeProperties(Project proj, Table table)
        {
            // With exactly two tables, the other one is a sensible default for the second table;
            // with more, nothing is chosen.
            if (proj.Tables.Count == 2)
            {
                SecondTable = proj.Tables.SingleOrDefault(tbl => tbl != table);
            }
        }

        /// <summary>
        /// Validates the values of this transformation's properties and sets flag ArePropertiesValid for the instance.
        /// </summary>
        /// <param name="proj">Parent project object, provides the source of the global parameters.</param>
        /// <returns>Collectiona of errors found during validation. Is null if no errors were found.</returns>
        public FSharpOption<Error[]> ValidateProperties(Project proj)
        {
            ErrorCollection res = new ErrorCollection(this);

            // Count errors stop validation early, so a step's own checks run only when its inputs
            // are wired correctly.
            if (Input.Count < InputCount)
                res.Add("Missing input table");
            else if (Input.Count > InputCount)
                res.Add("Too many input tables");
            else
            {
                // A second input whose table is gone means the referenced table was deleted or
                // never resolved.
                if (SecondInput != null)
                    if (SecondInput.Table == null)
                        res.AddError(new MissingTableError("Missing table sychronized with.", null));
            }

            if (res.Count > 0)
            {
                // res.Success may still be true if the added items are only warnings, yet they are
                // still returned.
                this.ArePropertiesValid = res.Success;
                return FSharpOption<Error[]>.Some(res.MakeArray());
            }

            ValidatePropertiesOverride(proj, res);

            this.ArePropertiesValid = res.Success;
            if (this.ArePropertiesValid)
                return FSharpOption<Error[]>.None;
            else
                return FSharpOption<Error[]>.Some(res.MakeArray());
        }

        /// <summary>
        /// Validates the properties specific to the concrete transformation and adds the errors found to the collection.
        /// </summary>
        /// <param name="proj">Parent project object, provides the source of the global parameters.</param>
        /// <param name="res">Collection receiving the errors found during validation.</param>
        protected virtual void ValidatePropertiesOverride(Project proj, ErrorCollection res) { }

        #region Static Properties

        /// <summary>
        /// Determines if this transformation's FirstInput is already calculated with some valid dataset.
        /// </summary>
        public bool IsFirstInputCalculated
        {
            // Unlike IsSecondInputCalculated this never throws, even for steps with no inputs.
            get { return MetaDataset.IsCalculated(FirstInput); }
        }

        /// <summary>
        /// Determines if this transformation's SecondInput is already calculated with some valid dataset.
        /// </summary>
        public bool IsSecondInputCalculated
        {
            get
            {
                CheckInputCount(2);
                return MetaDataset.IsCalculated(SecondInput);
            }
        }

        public bool IsLastInTable
        {
            get
            {
                // A step not attached to a table counts as last.
                return this.Table == null || this.Table.Transformations[this.Table.Transformations.Count - 1] == this;
            }
        }

        public bool CanAutoRun
        {
            get
            {
                // Steps with side effects never auto-run, however they were edited.
                return IsEdited && !this.CausesSideEffects;
            }
        }

        public virtual bool CausesSideEffects
        {
            get
            {
                return false;
            }
        }

        public Tuple<Dataset, Field[], int> Properties
        {
            get
            {
                // Throws if no first input is set or its dataset is not calculated yet.
                Dataset ds = Input[0].Dataset;
                return new Tuple<Dataset, Field[], int>(ds, ds.Fields, ds.Length);
            }
        }

        public Tuple<Dataset, Field[], int> Properties2
        {
            get
            {
                Dataset ds = Input[1].Dataset;
                return new Tuple<Dataset, Field[], int>(ds, ds.Fields, ds.Length);
            }
        }

        #endregion

        #region IXmlPersistable Members
        /// <summary>
        /// Collect all references to global parameters used in this transformation
        /// </summary>
        public virtual void CollectParameterNames()
        {

        }
        /// <summary>
        /// Collect all references to global parameters used in this transformation
        /// </summary>
        protected void CollectParameterNames(IEnumerable<String> names)
        {
            RefParameterNames.AddRange(names);
        }

        /// <summary>
        /// Collect columns used/needed by this transformation for calculation of output
        /// </summary>
        public virtual void CollectColumnNames()
        {

        }
        protected void CollectColumnNames(String name)
        {
            RefColumnNames.Add(name);
        }
        protected void CollectColumnNames(IEnumerable<String> names)
        {
            RefColumnNames.AddRange(names);
        }

        /// <summary>
        /// Initializes a transformation from an XML element.
        /// This method doesn't not initialize references to other model objects - parameters, etc.
        /// For that use the overload which has an additional Project parameter.
        /// </summary>
        /// <param name="data"></param>
        public virtual void ReadOverride(XElement data)
        {
        }

        public void Read(XElement data)
        {
            this.Note = XmlUtil.GetXAttributeValue(data, "Note", true);

            ReadOverride(data);
            CollectParameterNames();

            // Duplicates are removed because overrides may add the same parameter several times.
            this.RefParameterNames = this.RefParameterNames.Distinct().ToList();

            // Any step loaded from XML counts as edited.
            this.IsEdited = true;
        }

        public virtual void ReadReferences(XElement data, Project proj)
        {
        }

        public virtual XElement Save(string name)
        {
            XElement result = new XElement(name);
            XmlUtil.AddStringAttributeIfNotEmpty(result, "Note", this.Note);
            return result;
        }

        #endregion

        public static TransformationBase Create(String typeName)
        {
            // The XML element name must equal the class name in this namespace; an unknown name
            // makes CreateInstance throw.
            return (TransformationBase)Activator.CreateInstance("Morph.CSContracts", "Morph.CSContracts.Entities.Transformations." + typeName).Unwrap();
        }

        #region Abstract Methods

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        public abstract TransformationBase Clone();

        public abstract void GenerateDocumentation(Step step);

        #endregion
    }
}
