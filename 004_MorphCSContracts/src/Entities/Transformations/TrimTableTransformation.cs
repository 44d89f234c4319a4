/*
 * Defines a one-input step that keeps or removes RowCount rows from the top or the bottom of a
 * table. RemoveRows chooses keep or remove and ProcessBottomRows chooses top or bottom, giving
 * four combinations. RowCount is a TypifiedNumber that is validated against the project's
 * parameters, saved as a child element named "RowCount", and read back in place. The two flags are
 * saved as attributes.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Removes rows either above or below a number of rows.
    /// </summary>
    [DisplayName("Trim table")]
    [HelpTopic("trimtable")]
    [Tags(new[] { "Excel", "Filters" })]
    [MiniHelp("Keep or remove fixed number of rows from the top or the bottom of table.")]
    public class TrimTableTransformation : TransformationBase
    {
        public TrimTableTransformation()
            : base(1, 1)
        {
            // Defaults to one row; IsEdited is set, so the step can auto-run without user edits.
            RowCount = new TypifiedNumber(1);
            this.IsEdited = true;
        }

        private TypifiedNumber rowCount;

        public TypifiedNumber RowCount
        {
            get { return rowCount; }
            set { rowCount = value; }
        }

        private bool removeRows;

        public bool RemoveRows
        {
            get { return removeRows; }
            set { removeRows = value; }
        }

        private bool processBottomRows;

        public bool ProcessBottomRows
        {
            get { return processBottomRows; }
            set { processBottomRows = value; }
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // A minimum of 1 is passed to the number's own validation together with the project
            // parameters.
            var minValue = 1;
            RowCount.ValidateProperties(res, "Size", true, proj.Parameters,
                minValue,
                null,
                false,
                "Row count",
                null,
                null);
        }

        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                    return null;
                // Example: RemoveRows true and ProcessBottomRows false start the text with "Remove
                // top", followed by RowCount's quantity string for "row".
                return (removeRows ? "Remove " : "Keep ") +
                    (ProcessBottomRows ? "bottom" : "top") +
                    RowCount.ToQuantityString("row");
            }
        }

        public override void CollectParameterNames()
        {
            // Names go straight into RefParameterNames; base Read removes duplicates afterwards.
            RowCount.CollectParameterNames(this.RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            // The existing RowCount object is filled from the child element rather than replaced.
            RowCount.Read(data.Element("RowCount"));
            RemoveRows = XmlUtil.GetXAttributeBoolValue(data, "RemoveRows", false);
            ProcessBottomRows = XmlUtil.GetXAttributeBoolValue(data, "ProcessBottomRows", false);
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(RowCount.Save("RowCount"));
            result.Add(new XAttribute("RemoveRows", RemoveRows));
            result.Add(new XAttribute("ProcessBottomRows", ProcessBottomRows));
            return result;
        }

        public override TransformationBase Clone()
        {
            return new TrimTableTransformation()
            {
                RowCount = RowCount.Clone(),
                RemoveRows = RemoveRows,
                ProcessBottomRows = ProcessBottomRows
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Step changes the length of a table " +
                (RemoveRows ? "Remove " : "Keep ") +
                (ProcessBottomRows ? "bottom" : "top") +
                RowCount.ToQuantityString("row"));
        }
    }
}
