/*
 * Holds the settings for a single-input step that makes column names from one or more top rows,
 * either for all columns or for the listed ColumnNames. RowCount must fall within 1..10, and a
 * partial rename needs at least one listed column. The column list is persisted and documented
 * only when RenameAllColumns is false.
 */
using System.Xml.Linq;
using System.ComponentModel;
using System.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Make column names from one or more top rows.
    /// </summary>
    [DisplayName("Label columns")]
    [MiniHelp("Make column names from one or more top rows.")]
    [Tags(new[] { "Excel" })]
    [HelpTopic("labelcolumns")]
    public class LabelColumnsTransformation : TransformationBase
    {
        private int _rowCount;
        private bool _renameAllColumns;
        private StringCollection _columnNames;

        #region Constructor

        public LabelColumnsTransformation()
            : base(1, 1)
        {
            // These defaults pass validation: one row and all columns, so the empty ColumnNames
            // list is allowed.
            RowCount = 1;
            RenameAllColumns = true;
            ColumnNames = new StringCollection();
            // Clone builds through this constructor, so copies also start with IsEdited set.
            IsEdited = true;
        }

        #endregion

        #region Properties

        public int RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }

        public bool RenameAllColumns
        {
            get { return _renameAllColumns; }
            set { _renameAllColumns = value; }
        }

        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        #endregion

        #region Validation

        #region Overrides of TransformationBase
        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            // Worked case: a RowCount of 0 or 11 falls outside 1..10 and adds an
            // InvalidPropertyValueError.
            if (!Util.IsBetween(RowCount, 1, 10, true, true))
                res.AddError(new Errors.InvalidPropertyValueError(r.ia(-1102642463), r.ia(-1102642447), null));

            // The list matters only when renaming selected columns; with RenameAllColumns true, an
            // empty list is fine.
            if (!RenameAllColumns && !ColumnNames.Any())
                res.Add(r.ia(-1102604565));
        }

        #endregion
        #endregion

        #region Overrides

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                    return null;
                return r.ia(-1102642470) + ContractsUtil.QuantityString(RowCount, r.ia(-1102642675));
            }
        }

        public override void ReadOverride(XElement data)
        {
            // A missing row count reads as 0, which the 1..10 check in validation rejects.
            RowCount = XmlUtil.GetXAttributeIntValue(data, r.ia(-1102642665), 0);
            RenameAllColumns = XmlUtil.GetXAttributeBoolValue(data, r.ia(-1102642586), true);
            // The column list is read only for partial renames and only when its element exists;
            // otherwise the constructor's collection is left as it is.
            if (!RenameAllColumns)
                if (data.Element(r.ia(-1102585285)) != null)
                    ColumnNames.Read(data.Element(r.ia(-1102585285)));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(new XAttribute(r.ia(-1102642665), RowCount), new XAttribute(r.ia(-1102642586), RenameAllColumns));
            // Mirrors ReadOverride: the list element is written only for partial renames, so a
            // list left over while RenameAllColumns is true is not saved.
            if (!RenameAllColumns)
                res.Add(ColumnNames.Save(r.ia(-1102585285)));
            return res;
        }

        public override TransformationBase Clone()
        {
            // ColumnNames is set to ColumnNames.Clone() rather than to the original reference.
            return new LabelColumnsTransformation { RowCount = RowCount, RenameAllColumns = RenameAllColumns, ColumnNames = ColumnNames.Clone() };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Both conditional pieces switch on RenameAllColumns, so this one sentence covers both
            // the all-columns and the selected-columns case.
            step.Description.AddText(r.ia(-1102642563) + (RenameAllColumns ? r.ia(-1102584927) : r.ia(-1102642622)) + r.ia(-1102642267) + ContractsUtil.QuantityString(RowCount, r.ia(-1102642675)) + (RenameAllColumns ? r.ia(-1102609413) : r.ia(-1102585206)));
            if (!RenameAllColumns)
            {
                // Selected columns follow the sentence as an unordered list.
                step.Items.Add(new List(ListType.Unordered, ColumnNames));
            }
        }

        #endregion
    }
}
