/*
 * Defines the transform action that drops the named columns from its single input. The names live
 * in one StringCollection. Validation, the description, column collection, XML persistence under
 * "cols", cloning and documentation all read that collection.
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
    [MiniHelp("Remove one or more columns.")]
    [DisplayName("Remove columns")]
    [ActionCategory("Transform", new[] { "Basic" })]
    [HelpTopic("remove")]
    public class RemoveColumnsAction : ActionBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveColumnsAction"/> class.
        /// </summary>
        public RemoveColumnsAction()
            : base(1, 1)
        {
        }

        #endregion
        #region Private Fields

        private StringCollection _columnNames = new StringCollection();

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the list of columns to remove.
        /// </summary>
        /// <value>The names of the columns to remove.</value>
        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        #endregion
        #region Protected Methods

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // An empty list is an error. The existence check runs only once the first input is
            // calculated, so before that, unknown names go unreported.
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
                    // Indexing element 0 needs a non-empty list, which validation requires.
                    // Example: with the five names a to e, the text is "removes a and b and 3
                    // other columns", with each shown name formatted by ContractsUtil.ColumnName.
                    var res = "removes " + ContractsUtil.ColumnName(ColumnNames[0]);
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
            // Read and Save both use the "cols" element, so a change to one must be matched in the
            // other.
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
            var cloned = this.Clone<RemoveColumnsAction>();
            // The list is cloned, so the copy's names can be edited without changing this action.
            cloned.ColumnNames = ColumnNames.Clone();
            return cloned;
        }

        public override void GenerateDocumentation(
            Step step, 
            Appendices appendices, 
            DataConnectorCollection sharedDataConnectors) 
        {
            // ContractsUtil.QuantityString builds the count phrase from the number of names, and
            // the full list then follows as an unordered list item.
            step.Description.AddText("removes " + ContractsUtil.QuantityString(ColumnNames.Count, "column") + ":", null);
            step.Items.Add(new List(
                ListType.Unordered,
                ColumnNames));
        }

        #endregion
    }
}
