/*
 * Defines the transform action that keeps only the named columns of its single input and drops the
 * rest. The selection is one StringCollection. Validation, the description, column collection, XML
 * persistence under "cols", cloning and documentation all work on that collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [MiniHelp("Remove all columns except selected.")]
    [DisplayName("Select columns")]
    [ActionCategory("Transform", new[] { "Basic" })]
    [HelpTopic("select")]
    public class SelectColumnsAction : ActionBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectColumnsAction"/> class.
        /// </summary>
        public SelectColumnsAction()
            : base(1, 1)
        {
        }

        #endregion
        #region Private Fields

        private StringCollection _columnNames = new StringCollection();

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the list of selected column names.
        /// </summary>
        /// <value>The names of the columns that will be selected.</value>
        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        #endregion
        #region Protected Methods

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // No selection is an error. Names are checked against the input only once the first
            // input is calculated, so before that a missing name is not reported.
            if (ColumnNames.Any() == false)
            {
                res.Add("The list of columns is empty.");
            }

            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames, null);
            }
        }

        #endregion
        #region Public Methods

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Reading element 0 relies on validation having required at least one name.
                    // Example: with four names p, q, r and s, the text is "selects p and q and 2
                    // other columns".
                    var res = "selects " + ContractsUtil.ColumnName(ColumnNames[0]);
                    if (ColumnNames.Count > 1)
                    {
                        res += " and " + ContractsUtil.ColumnName(ColumnNames[1]);
                    }
                    if (ColumnNames.Count > 2)
                    {
                        res += string.Format(" and {0} other columns", ColumnNames.Count - 2);
                    }
                    return res;
                }
                return null;
            }
        }

        public override void CollectColumnNames() 
        {
            CollectColumnNames(ColumnNames);
        }

        public override void ReadOverride(XElement data) 
        {
            // The "cols" element name is shared with Save; the two must stay identical for a saved
            // action to load again.
            ColumnNames.Read(data.Element("cols"));
        }

        public override XElement Save(string name) 
        {
            var res = base.Save(name);
            res.Add(ColumnNames.Save("cols"));
            return res;
        }

        public override ActionBase Clone() 
        {
            var cloned = this.Clone<SelectColumnsAction>();
            // Cloning the list keeps the copy's selection independent of this action's.
            cloned.ColumnNames = ColumnNames.Clone();
            return cloned;
        }

        public override void GenerateDocumentation(
            Step step, 
            Appendices appendices, 
            DataConnectorCollection sharedDataConnectors) 
        {
            // The count phrase comes from ContractsUtil.QuantityString on the number of names, and
            // each selected name is then listed as an unordered item.
            step.Description.AddText("selects " + ContractsUtil.QuantityString(ColumnNames.Count, "column") + ":", null);
            step.Items.Add(new List(
                ListType.Unordered,
                ColumnNames));
        }

        #endregion
    }
}
