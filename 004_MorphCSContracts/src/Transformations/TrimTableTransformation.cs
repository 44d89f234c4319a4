/*
 * Configures a trim step with one input and one output that keeps or removes a fixed number of
 * rows from the top or the bottom of a table. The count is a TypifiedNumber that is validated
 * against project parameters, and CollectParameterNames reports any parameters it refers to. Two
 * flags choose keep or remove and top or bottom. Read and Save store these flags under the
 * attribute names remove and isFromBottom, not under the property names.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.CSContracts;
namespace Morph.CSContracts.Transformations
{
    [DisplayName("Trim table")]
    [ActionCategory("Transform", "Excel", "Filters")]
    [MiniHelp("Keep or remove a fixed number of rows from the top or the bottom of table.")]
    [HelpTopic("trimtable")]

    public class TrimTableTransformation : ActionBase
    {
        #region Properties

        /// <summary>
        /// Defaults to 1, so a new step acts on a single row until the count is changed.
        /// </summary>
        private TypifiedNumber _rowCount = new TypifiedNumber(1);
        public TypifiedNumber RowCount
        {
            get { return _rowCount; }
            set { _rowCount = value; }
        }

        /// <summary>
        /// False means keep. With ProcessBottomRows this gives four modes; for example RemoveRows
        /// true, ProcessBottomRows true and a count of 3 describes removing the last 3 rows.
        /// </summary>
        private bool _remove;
        public bool RemoveRows
        {
            get { return _remove; }
            set { _remove = value; }
        }

        private bool _isFromBottom;
        public bool ProcessBottomRows
        {
            get { return _isFromBottom; }
            set { _isFromBottom = value; }
        }
        #endregion

        #region Native methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public TrimTableTransformation()
            : base(1, 1)
        {
            this.IsEdited = true;
        }

        /// <summary>
        /// The actual implementation of the properties validation.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The count is required and must lie between 0 and int.MaxValue, so zero passes;
            // keeping the first 0 rows is a valid setting.
            RowCount.ValidateProperties(res, "Row Count", true, proj.Parameters, 0m, int.MaxValue, false, "Row count");
        }
        #endregion

        #region General Overrides
        public override string Description
        {
            get
            {
                // Null signals invalid settings to the caller instead of a partial sentence.
                if (!ArePropertiesValid) return null;
                return (RemoveRows ? "Remove " : "Keep ") +
                     (ProcessBottomRows ? "the last " : "the first ") +
                     RowCount.ToQuantityString("row");
            }
        }

        public override void CollectParameterNames()
        {
            RowCount.CollectParameterNames(this.RefParameterNames);
        }
        #endregion

        #region Reading / Saving methods
        public override void ReadOverride(XElement data)
        {
            this.RowCount.Read(data.Element("RowCount"));
            RemoveRows = XmlUtil.GetXAttributeBoolValue(data, "remove", false);
            ProcessBottomRows = XmlUtil.GetXAttributeBoolValue(data, "isFromBottom", false);
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(this.RowCount.Save("RowCount"));
            // The attribute names follow the fields, not the properties, and ReadOverride must use
            // the same two names or saved flags will not load.
            res.Add(new XAttribute("remove", RemoveRows));
            res.Add(new XAttribute("isFromBottom", ProcessBottomRows));
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(
                "Takes the input table and " + (RemoveRows ? "Remove " : "Keep ") +
                (ProcessBottomRows ? "the last " : "the first ") +
                RowCount.ToQuantityString("row"), null);
        }
        #endregion
    }
}
