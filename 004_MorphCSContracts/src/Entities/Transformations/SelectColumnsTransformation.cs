/*
 * Configures a step that keeps only the listed columns of its input and drops the rest. The
 * ordered name list in ColumnNames is the only state. It is validated, summarized, reported to the
 * column-name collector, saved under a Columns element and cloned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Entities;

namespace Morph.CSContracts.Entities.Transformations
{
    [DisplayName("Select columns"), Tags("Basic"), HelpTopic("select"), MiniHelp("Remove all columns except selected.")]
    public class SelectColumnsTransformation : TransformationBase
    {
        private StringCollection names;

        // public constructors ------------------  

        public SelectColumnsTransformation()
          : base(1, 1)
        {
            ColumnNames = new StringCollection();
        }



        // public properties --------------------- 

        public StringCollection ColumnNames
        {
            get { return names; }
            set { names = value; }
        }



        // protected methods (TransformationBase) -------------------

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // An empty list is an error, and the listed names must exist in the input once its
            // dataset is calculated.
            if (!ColumnNames.Any())
            {
                res.Add("At least one column must be selected.");
            }
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
            }
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Indexes the first name directly, relying on the empty case being the error
                    // raised in validation. For five columns A to E the result is "Keep columns A,
                    // B and 3 more", with each name formatted by ContractsUtil.ColumnName.
                    var res = "Keep columns " + ContractsUtil.ColumnName(ColumnNames[0]);
                    if (ColumnNames.Count > 1)
                    {
                        res += ", " + ContractsUtil.ColumnName(ColumnNames[1]);
                    }
                    if (ColumnNames.Count > 2)
                    {
                        res += " and " + (ColumnNames.Count - 2) + " more";
                    }
                    return res;
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            ColumnNames.Read(data.Element("Columns"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(ColumnNames.Save("Columns"));
            return res;
        }

        public override TransformationBase Clone()
        {
            // The list is passed through Clone rather than handed over by reference.
            return new SelectColumnsTransformation() { ColumnNames = ColumnNames.Clone() };
        }

        public override void GenerateDocumentation(Step step)
        {
            // The sentence states the count through ContractsUtil.QuantityString, and the names
            // follow as an unordered list.
            step.Description.AddText("Keep columns " + ContractsUtil.QuantityString(ColumnNames, "column") + " in the output table.");
            step.Items.Add(new List(ListType.Unordered, ColumnNames));
        }
    }
}
