/*
 * Configures a two-input step that picks between the current table and a second table depending on
 * which is not empty. PrimaryPriority decides which table is tried first, and the description
 * wording follows that choice. The second table is held as a Table link that feeds the second
 * input, with a stored name as fallback. The base members SecondTable and SecondTableName map onto
 * OtherTable and TableName. As with other steps, ReadOverride reads the name and ReadReferences
 * then resolves it to a table.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations {
    [HelpTopic("either")]
    [Tags("Workflow")]
    [MiniHelp("Between current table and another table choose one that is not empty.")]
    [DisplayName("Either table")]
    public class EitherTableTransformation : TransformationBase {
        /// <summary>
        /// _otherTable drives SecondInput; _tableName is the fallback name returned when no table
        /// is linked.
        /// </summary>
        private Table _otherTable;
        private string _tableName;

        #region Construction

        /// <summary>
        /// Instantiates an empty transformation.
        /// </summary>
        public EitherTableTransformation()
            : base(2, 1) {
            TableName = string.Empty;
            // New instances give the current table priority, but ReadOverride uses false when the
            // attribute is missing.
            PrimaryPriority = true;
        }
        #endregion

        #region Properties
        public Table OtherTable {
            get { return _otherTable; }
            set {
                _otherTable = value;
                // Clearing the link with null empties SecondInput but leaves _tableName, so the
                // name still appears in text and in saved XML.
                if (_otherTable != null) {
                    SecondInput = _otherTable.Output;
                    TableName = _otherTable.Name;
                } else SecondInput = null;
            }
        }
        public bool PrimaryPriority { get; set; }

        public string TableName {
            get {
                // A linked table's own name wins, so a renamed table is shown correctly even
                // before _tableName is updated.
                if (_otherTable != null) return _otherTable.Name;
                return _tableName;
            }
            set { _tableName = value; }
        }

        /// <summary>
        /// Base-class code that sets the second table goes through the OtherTable setter, so
        /// SecondInput stays wired.
        /// </summary>
        public override Table SecondTable {
            get {
                return OtherTable;
            }
            set {
                OtherTable = value;
            }
        }

        public override string SecondTableName {
            get {
                return TableName;
            }
            set {
                TableName = value;
            }
        }

        public override void HandleSecondTableRename(Table table, string newName) {
            // A reference comparison, so the stored name changes only when the renamed table is
            // this step's second table; this keeps the fallback name current if the link is
            // cleared later.
            if (table == SecondTable) TableName = newName;
        }

        public override void InitializeProperties(Project proj, Table table) {
            base.InitializeProperties(proj, table);

            // Set IsEdited only if SecondTable could be determined.
            IsEdited = SecondTable != null;
        }

        #endregion

        #region Base class overrides

        public override string Description {
            get {
                // Both branches return null for invalid properties; only the order of the two
                // tables in the sentence differs.
                if (PrimaryPriority) {
                    if (!ArePropertiesValid) return null;

                    return "Choose current table if not empty, otherwise choose " + ContractsUtil.TableName(TableName);
                }

                if (!ArePropertiesValid) return null;

                return "Choose table " + ContractsUtil.TableName(TableName) + " if not empty, otherwise select current table.";
            }
        }

        public override void ReadOverride(XElement data) {
            TableName = XmlUtil.GetXAttributeValue(data, Constants.Table, true);
            // A missing attribute reads as false, unlike the constructor default of true.
            PrimaryPriority = XmlUtil.GetXAttributeBoolValue(data, Constants.PrimaryPriority, false);
        }

        public override void ReadReferences(XElement data, Project proj) {
            OtherTable = proj.ModelObjects.FindTableByKey(TableName);
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            // An empty table name is not written at all.
            XmlUtil.AddStringAttributeIfNotEmpty(el, Constants.Table, TableName);
            el.Add(new XAttribute(Constants.PrimaryPriority, PrimaryPriority));

            return el;
        }

        public override TransformationBase Clone() {
            // OtherTable is assigned, not copied, so the clone links to the same Table object and
            // feeds its second input from it.
            var res = new EitherTableTransformation { OtherTable = OtherTable, TableName = TableName, PrimaryPriority = PrimaryPriority };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            if (PrimaryPriority) {
                step.Description.AddText("Choose current table if not empty, otherwise choose ");
                step.Description.AddTableName(TableName, true);
                step.Description.AddText(".");
                return;
            }

            step.Description.AddText("Choose table ");
            step.Description.AddTableName(TableName, true);
            step.Description.AddText(" if not empty, otherwise select current table.");
        }

        #endregion
    }
}
