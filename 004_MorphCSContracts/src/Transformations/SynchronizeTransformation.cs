using System.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;


namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// A step in a workflow, to wait on the calculation of another table.
    /// </summary>
    [HelpTopic("synchronize")]
    [MiniHelp("Wait until another table is calculated.")]
    [DisplayName("Synchronize")]
    [ActionCategory("Workflow", "Internal")]
    public class SynchronizeTransformation : ActionBase
    {
        /// <summary>
        /// Holds the live table reference, while _tableName keeps the name for when no table object
        /// is set, for example after loading by name.
        /// </summary>
        private Table _otherTable;
        private string _tableName = string.Empty;


        /// <summary>
        /// Constructor.
        /// </summary>
        public SynchronizeTransformation()
            : base(2, 1)
        {
        }


        /// <summary>
        /// Other table property. Identifies the table which needs to be complete first.
        /// </summary>
        public Table OtherTable
        {
            get { return _otherTable; }
            set
            {
                // Setting a table also routes its output into the second input, which is what
                // makes this step wait on that table.
                _otherTable = value;
                if (_otherTable != null)
                {
                    SecondInput = _otherTable.Output;
                    // The name is copied so that TableName still reports it if the table reference
                    // is later cleared.
                    TableName = _otherTable.Name;
                }
                else
                {
                    // Clearing the table detaches the second input but keeps the last known name
                    // in _tableName.
                    SecondInput = null;
                }
            }
        }

        /// <summary>
        /// Table name property.
        /// </summary>
        public string TableName
        {
            // A live table's current name takes priority over the stored name, so renames show up
            // even before HandleSecondTableRename runs.
            get { return _otherTable != null ? _otherTable.Name : _tableName; }
            set { _tableName = value; }
        }


        /// <summary>
        /// Secondary table interface property.
        /// Return the name of table whose calculation needs to be complete first.
        /// </summary>
        public override Table SecondTable
        {
            get { return OtherTable; }
            set { OtherTable = value; }
        }

        /// <summary>
        /// Secondary table name interface property.
        /// Return the name of table whose calculation needs to be complete first.
        /// </summary>
        public override string SecondTableName
        {
            get { return TableName; }
            set { TableName = value; }
        }

        /// <summary>
        /// The name of the other table property - this is the name shown in the property grid to
        /// provide a context sensitive explanation.
        /// </summary>
        public override string SecondTablePropertyName
        {
            get { return "Table"; }
        }


        /// <summary>
        /// Handle the event of a table being renamed - if OtherTable has been renamed we need to
        /// reflect within the synchronize task (assuming it is set).
        /// </summary>
        /// <param name="table">The table raising the event.</param>
        /// <param name="newName">The new name for the table.</param>
        /// <remarks>A baseline table never needs to be updated because we are only dealing
        /// with Synchronize tasks, and a baseline table cannot reference another one.</remarks>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // criteria: if this table has become the secondary table needed
            if (table == SecondTable)
            {
                // update the table name; don't need to worry about pointers because has only a secondary table
                TableName = newName;
            }
        }

        /// <summary>
        /// Initialize the action properties from the context of the calling table.
        /// </summary>
        /// <param name="proj">The parent project.</param>
        /// <param name="table">The parent table.</param>
        /// <remarks>
        /// This allows the initial values to be linked to the existing values if desired.</remarks>
        public override void InitializeProperties(Project proj, Table table)
        {
            base.InitializeProperties(proj, table);

            // =============================================================================================================
            // set the task defaults apart from those of the base class

            IsEdited = SecondTable != null;
            // =============================================================================================================
        }

        /// <summary>
        /// Describes the action.
        /// </summary>
        public override string Description
        {
            get
            {
                // Returning null signals that no description is available while the properties are
                // invalid.
                if (!ArePropertiesValid) return null;
                else return ContractsPhrases.PauseUntilTableCalculationCompleteFor +
                    ContractsUtil.TableName(TableName) + ContractsPhrases.HasBeenCalculated;
            }
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(ContractsPhrases.DocPauseUntilTable);
            step.Description.AddTableName(TableName, true);
            step.Description.AddText(ContractsPhrases.DocHasBeenCalculated);
        }
    }
}
