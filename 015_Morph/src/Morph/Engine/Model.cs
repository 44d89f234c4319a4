using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// The module that a run evaluates, with the state the run keeps beside it: where the module
    /// stands and who called it, the table chosen as its result, the dataset handed in by a caller,
    /// the step counter and the errors found while building it.
    /// </summary>
    [Serializable]
    public partial class Model
    {
        internal Module ModuleValue;
        internal ModuleLocation LocationValue;
        internal FSharpList<ModuleLocation> CallerLocationsValue;
        internal FSharpOption<Table> ExpectedResultValue;
        internal FSharpOption<Dataset> InputDatasetValue;
        internal FSharpRef<int> StepCountValue;
        internal List<Error> ErrorList;
        internal string EnvironmentNameValue;
        internal ParameterCollection ParametersValue;

        /// <summary>
        /// A model of the given module, called by no other module.
        /// </summary>
        public Model(Module module)
            : this(module, FSharpList<ModuleLocation>.Empty)
        {
        }

        /// <summary>
        /// A model of the given module that runs with the given parameters in place of the module's (the desktop runs
        /// with a copy of them, so that a run leaves the module's own parameters as they were).
        /// </summary>
        public Model(Module module, ParameterCollection parameters)
            : this(module, FSharpList<ModuleLocation>.Empty)
        {
            ParametersValue = parameters;
        }

        /// <summary>
        /// A model of the given module, called from the given chain of modules (nearest caller first).
        /// </summary>
        public Model(Module module, FSharpList<ModuleLocation> callerLocations)
        {
            ModuleValue = module;
            LocationValue = new ModuleLocation(module);
            CallerLocationsValue = callerLocations;
            // The module's own result table, if it names one, is the table a call of it returns.
            ExpectedResultValue = module.ResultTable;
            InputDatasetValue = null;
            StepCountValue = new FSharpRef<int>(0);
            ErrorList = new List<Error>();
            EnvironmentNameValue = string.Empty;
        }

        /// <summary>Gets the module evaluated by this model.</summary>
        public Module Module => ModuleValue;

        /// <summary>Gets the project that holds the module.</summary>
        public Morph.CSContracts.Project Project => ModuleValue.Project;

        /// <summary>Gets the parameters of the module, or those the run was given in their place.</summary>
        public ParameterCollection Parameters => ParametersValue ?? ModuleValue.Parameters;

        /// <summary>Gets where the module stands (project path and module name).</summary>
        public ModuleLocation Location => LocationValue;

        /// <summary>Gets the locations of the modules that called this one, nearest first.</summary>
        public FSharpList<ModuleLocation> CallerLocations => CallerLocationsValue;

        /// <summary>Gets the tables of the module, in module order.</summary>
        public Table[] Tables => ModuleValue.Tables.ToArray();

        /// <summary>Gets every action of every table of the module.</summary>
        public ActionBase[] AllActions => ModuleValue.Actions.ToArray();

        /// <summary>The module's actions (AllActions, under the name ModelServices reads).</summary>
        public ActionBase[] Actions => AllActions;

        /// <summary>
        /// Gets or sets the table whose result the run returns; None (null) when the run selects none.
        /// </summary>
        public FSharpOption<Table> ExpectedResult
        {
            get => ExpectedResultValue;
            set => ExpectedResultValue = value;
        }

        /// <summary>Gets the table chosen as the result, if one is.</summary>
        public FSharpOption<Table> Table => ExpectedResultValue;

        /// <summary>
        /// Gets or sets the dataset that a calling module hands in as this module's input.
        /// </summary>
        public FSharpOption<Dataset> InputDataset
        {
            get => InputDatasetValue;
            set => InputDatasetValue = value;
        }

        /// <summary>Gets the dataset a calling module handed in (InputDataset), as Input actions read it.</summary>
        public FSharpOption<Dataset> Dataset => InputDatasetValue;

        /// <summary>Gets the module's parameters (Parameters, under the name SearchFilter reads).</summary>
        public ParameterCollection lmTrace => Parameters;

        /// <summary>Gets the module's parameters (Parameters, under the name SlidingAggregator reads).</summary>
        public ParameterCollection tableMain => Parameters;

        /// <summary>Gets the count of steps (actions and iterations) run so far on this model.</summary>
        public FSharpRef<int> StepCount => StepCountValue;

        /// <summary>Gets or sets the name of the environment the run stands in.</summary>
        public string EnvironmentName
        {
            get => EnvironmentNameValue;
            set => EnvironmentNameValue = value;
        }

        /// <summary>Gets the errors recorded on the model since the last reset.</summary>
        public Error[] Errors => ErrorList.ToArray();

        internal void AddError(Error error)
        {
            ErrorList.Add(error);
        }

        /// <summary>Clears the errors left by an earlier run, those recorded on its RunInfo too.</summary>
        public void ResetErrors()
        {
            ErrorList.Clear();
            ModuleValue.RunErrors = Array.Empty<Error>();
        }

        /// <summary>
        /// Reduces a called model to its tables. The module's model objects are its tables
        /// (Module.ModelObjects), so nothing else is dropped; a result table chosen earlier gives
        /// way to the module's own (as a new model starts), and a caller may choose another afterwards.
        /// </summary>
        public void KeepOnlyTables()
        {
            ExpectedResultValue = ModuleValue.ResultTable;
        }

        /// <summary>
        /// Sets the named parameter of this (called) model to a text, as a [Call] passes a constant. The parameter
        /// reads the text as its kind does (IWriteableParameter.AssignText); an unknown name, a calculated
        /// parameter or a value the parameter refuses gives the error.
        /// </summary>
        public FSharpResult<ParameterBase, Error> BindParameter(string name, string value)
        {
            return BindParameter(name, value, p => p.AssignText(value));
        }

        /// <summary>
        /// Sets the named parameter of this (called) model to a cell, as a [Call] passes another parameter's
        /// value or an evaluated expression (IWriteableParameter.AssignCell).
        /// </summary>
        public FSharpResult<ParameterBase, Error> BindParameter(string name, Cell value)
        {
            return BindParameter(name, value?.Content, p => p.AssignCell(value));
        }

        private FSharpResult<ParameterBase, Error> BindParameter(string name, string shown, Func<IWriteableParameter, FSharpOption<Error>> assign)
        {
            ParameterBase parameter = Parameters.FindByName(name);
            if (parameter == null)
            {
                return FSharpResult<ParameterBase, Error>.NewError(new Error("Parameter " + name + " is not defined."));
            }
            if (!(parameter is IWriteableParameter writeable))
            {
                return FSharpResult<ParameterBase, Error>.NewError(new Error($"Cannot set parameter {name} value = {shown}."));
            }
            FSharpOption<Error> refused = assign(writeable);
            return refused != null
                ? FSharpResult<ParameterBase, Error>.NewError(refused.Value)
                : FSharpResult<ParameterBase, Error>.NewOk(parameter);
        }

        /// <summary>
        /// The parameters of this model as a call applies the bound ones: each model parameter, or the bound
        /// parameter of the same name in its place.
        /// </summary>
        public ParameterBase[] ApplyParameters(FSharpList<ParameterBase> boundParameters)
        {
            return Parameters
                .Select(p => boundParameters.FirstOrDefault(b => string.Equals(b.Name, p.Name)) ?? p)
                .ToArray();
        }

        /// <summary>
        /// The parameters of this model that a call did not assign (those not among the given ones), in the
        /// model's order: an iteration's error shows them beside the assigned ones.
        /// </summary>
        public ParameterBase[] GetRemainingParameters(ParameterBase[] assignedParameters)
        {
            return Parameters.Where(p => !assignedParameters.Contains(p)).ToArray();
        }
    }
}
