/*
 * Defines a start step that derives a new table from an existing table, which it links by name.
 * Loading takes two passes: ReadOverride reads only the stored name, and ReadReferences then looks
 * up that name in the project. Setting SourceTable wires the step's first input to the table's
 * output and copies the table's name. Save prefers the linked table's current name and falls back
 * to the stored one.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations {
    [DisplayName("Derive table")]
    [StartTransformation]
    [MiniHelp("Derive a new table from existing table.")]
    [Tags("Derive")]
    [HelpTopic("derive")]
    public class DeriveTableTransformation : TransformationBase {
        /// <summary>
        /// Backing field; the SourceTable setter keeps FirstInput and SourceTableName in step with
        /// it.
        /// </summary>
        private Table _sourceTable;

        #region Construction

        /// <summary>
        /// Instantiates an empty transformation.
        /// </summary>
        public DeriveTableTransformation()
            : base(1, 1) {
            SourceTableName = string.Empty;

            IsEdited = true; // There is no reason why Derive transformation should look uninitialized.
        }

        #endregion

        #region Properties

        public string SourceTableName { get; set; }
        public Table SourceTable {
            get { return _sourceTable; }
            set {
                _sourceTable = value;
                // Setting null clears FirstInput but keeps SourceTableName, so Save, Description
                // and documentation can still show the last known name.
                if (_sourceTable != null) {
                    FirstInput = _sourceTable.Output;
                    SourceTableName = _sourceTable.Name;
                } else FirstInput = null;
            }
        }

        #endregion

        #region Base class overrides
        public override string Description
        {
            get
            {
                if (!ArePropertiesValid) return null;

                return "Derive from " + ContractsUtil.TableName(SourceTableName);
            }
        }

        public override void ReadOverride(XElement data) {
            SourceTableName = XmlUtil.GetXAttributeValue(data, Constants.SourceTable, true);
        }

        public override void ReadReferences(XElement data, Project proj) {
            // Must run after ReadOverride, because the lookup key is the name read there; if no
            // table matches, the setter clears FirstInput.
            SourceTable = proj.ModelObjects.FindTableByKey(SourceTableName);
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            // Without a linked table the stored name is written instead.
            el.Add(new XAttribute(Constants.SourceTable, SourceTable != null ? SourceTable.Name : SourceTableName ?? string.Empty));

            return el;
        }

        public override TransformationBase Clone() {
            // Initializers run left to right: the SourceTable setter writes the name first, and
            // the explicit SourceTableName then keeps the stored name even when no table is
            // linked.
            var res = new DeriveTableTransformation { SourceTable = SourceTable, SourceTableName = SourceTableName };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            step.Description.AddText("Derive from table ");
            step.Description.AddTableName(SourceTableName, true);
        }

        #endregion
    }
}
