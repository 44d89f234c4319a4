using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// An action which returns a non-empty table of two. Input table is the first one (see <c>PrimaryPriority</c>).
    /// </summary>
    [MiniHelp("Between the current table and another table choose the one that is not empty.")]
    [HelpTopic("either")]
    [DisplayName("Either table")]
    [ActionCategory("Workflow", "Internal")]
    public class EitherTableTransformation : ActionBase
    {
        #region Fields

        /// <summary>
        /// Defaults to true for new steps, but ReadOverride uses false when the attribute is
        /// absent.
        /// </summary>
        bool primaryPriority = true;
        Table otherTable;
        string tableName = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the operation.
        /// </summary>
        public EitherTableTransformation()
            : base(2, 1)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the first table (the one this operation was added to) should have a priority
        /// </summary>
        public bool PrimaryPriority
        {
            get => primaryPriority;
            set => primaryPriority = value;
        }

        /// <summary>
        /// Returns the other table which was chosen (unless rejected) to connect to the second input of
        /// the operation
        /// </summary>
        public Table OtherTable
        {
            get => otherTable;
            set
            {
                // Setting the table also wires its output to the second input and copies its name,
                // so the cached name survives a later null.
                otherTable = value;
                if( otherTable != null )
                {
                    SecondInput = otherTable.Output;
                    TableName = otherTable.Name;
                }
                else
                {
                    // The cached tableName is kept when the table is cleared, so the description
                    // can still name it.
                    SecondInput = null;
                }
            }
        }

        /// <summary>
        /// Name of the selected table to merge using this operation
        /// </summary>
        public string TableName
        {
            get
            {
                // A live table always wins over the cached name, so renames are reflected without
                // updating tableName.
                if( otherTable != null )
                {
                    return otherTable.Name;
                }
                return tableName;
            }
            set => tableName = value;
        }

        /// <summary>
        /// Gets/sets the second table connected to the operation. The same as <c>OtherTable</c>
        /// </summary>
        public override Table SecondTable
        {
            get => OtherTable;
            set => OtherTable = value;
        }

        /// <summary>
        /// Gets the name of the second table connected to the operation. The same as <c>TableName</c>
        /// </summary>
        public override string SecondTableName
        {
            get => TableName;
            set => TableName = value;
        }

        /// <summary>
        /// Name of the property holding the second table
        /// </summary>
        public override string SecondTablePropertyName => nameof(Transformations.EitherTableTransformation.OtherTable);

        /// <summary>
        /// Invoked during renaming of the second table connected to the operation.
        /// </summary>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference comparison: only a rename of the connected table updates the cached name.
            if( table == SecondTable )
            {
                TableName = newName;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets default state of the operation after it is created in the UI and added to the server
        /// </summary>
        public override void InitializeProperties(Project proj, Table table)
        {
            base.InitializeProperties(proj, table);
            // A new step counts as edited only if a second table was already attached.
            IsEdited = SecondTable != null;
        }
        
        /// <summary>
        /// Gets the textual description of the operation
        /// </summary>
        public override string Description
        {
            get
            {
                if( PrimaryPriority )
                {
                    if( !ArePropertiesValid )
                    {
                        return null;
                    }
                    return "Use this table, unless it's empty then use " + ContractsUtil.TableName(TableName) +
                           "; ";
                }
                else
                {
                    if( !ArePropertiesValid )
                    {
                        return null;
                    }
                    return "Use " + ContractsUtil.TableName(TableName) +
                           ", unless it's empty then use this table; ";
                }
            }
        }

        /// <summary>
        /// Deserializes the specific steps properties from the XML defining them.
        /// Not supposed to be called by external systems.
        /// </summary>
        /// <param name="data">The container XML element.</param>
        public override void ReadOverride(XElement data)
        {
            // Only the priority flag is persisted here; the other table is restored through base
            // class references.
            PrimaryPriority = data.GetXAttributeBoolValue("PrimaryPriority", false);
        }

        /// <summary>
        /// Serializes the operation properties in XML.
        /// Not supposed (and almost certainly not able) to be called from external code.
        /// </summary>
        /// <param name="name">Name of the element to wrap the operation properties.</param>
        /// <returns>XML element with serialized operation properties.</returns>
        public override XElement Save(string name)
        {
            var x = base.Save(name);
            x.Add(new XAttribute("PrimaryPriority", PrimaryPriority));
            return x;
        }

        /// <summary>
        /// Generates documentation about the step.
        /// </summary>
        /// <param name="step">Step documentation will be generated for.</param>
        /// <param name="appendices">Appendices of the project.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            if( PrimaryPriority )
            {
                step.Description.AddText("Use this table, unless it's empty then use ");
                step.Description.AddTableName(TableName, true);
                step.Description.AddText("; ");
            }
            else
            {
                step.Description.AddText("Use ");
                step.Description.AddTableName(TableName, true);
                step.Description.AddText(", unless it's empty then use this table; ");
            }
        }
        
        #endregion
    }
}
