/*
 * Defines an action that adds one or more columns, each given by a name and an expression, at a
 * position set by a ColumnPositionRule, with an option for what happens when a column already
 * exists. It validates, describes and documents these settings, and it reports the parameter and
 * column names they use. It reads and writes them as XML, using the same keys on both sides. Clone
 * copies the column collection and the position rule so the clone does not share them with this
 * action.
 */
using System;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Add/calculate column(s)")]
    [HelpTopic("addcolumn")]
    [MiniHelp("Add one or more new columns calculated as expressions (formulas).")]
    [ActionCategory("Transform", "Basic")]
    [ActionCapability(ActionCapability.AddColumn)]
    [ActionCapability(ActionCapability.Formula)]
    public class AddColumnsAction : ActionBase
    {
        /// <summary>
        /// Starts with one empty name/expression pair, so a new action already has a row to fill
        /// in.
        /// </summary>
        private NameExpressionPairCollection columns = new NameExpressionPairCollection(new[]
                                                                                      {
                                                                                          new NameExpressionPair()
                                                                                      });

        private ColumnPositionRule insertPosition;

        private ColumnExistsOption columnExistsOption;

        public AddColumnsAction()
            : base(1, 1)
        {
            // Assigning through the property also sets the rule's Action back to this instance.
            InsertPosition = new ColumnPositionRule(false);
            IsEdited = true;
        }

        public NameExpressionPairCollection Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }

        public ColumnExistsOption ColumnExistsOption
        {
            get
            {
                return columnExistsOption;
            }
            set
            {
                columnExistsOption = value;
            }
        }

        public ColumnPositionRule InsertPosition
        {
            get
            {
                return insertPosition;
            }
            set
            {
                insertPosition = value;
                // The rule is given a reference to its owning action, so any rule assigned here,
                // including a cloned one, is pointed at this action.
                insertPosition.Action = this;
            }
        }

        /// <summary>
        /// An empty list adds an error, and each name is then checked on its own. With several
        /// invalid names, one error is added per name before the position rule adds its own.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (Columns.IsListNullOrEmpty())
            {
                res.Add(dw.alr(14762938));
            }

            foreach (NameExpressionPair pair in Columns)
            {
                ValidationUtil.ValidateColumnName(res, pair.Name, dw.alr(14762985));
            }

            InsertPosition.ValidateProperties(res);
        }

        /// <summary>
        /// Null when properties are invalid. With one column it shows the name and the expression,
        /// and with two it shows both names. With more it shows the first two names plus the rest:
        /// exactly three columns uses fixed wording for the one extra, while five columns gives the
        /// count 3.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (Columns.Any())
                    {
                        string str = dw.alr(14763007);
                        if (Columns.Count == 1)
                        {
                            str += ContractsUtil.ColumnName(Columns[0].Name) + dw.alr(14762960) + Columns[0].Expression.Value;
                        }
                        else if (Columns.Count == 2)
                        {
                            str += ContractsUtil.ColumnName(Columns[0].Name) + dw.alr(14762970) + ContractsUtil.ColumnName(Columns[1].Name);
                        }
                        else
                        {
                            str += ContractsUtil.ColumnName(Columns[0].Name) + dw.alr(14763046) + ContractsUtil.ColumnName(Columns[1].Name) +
                                   dw.alr(14763055) + (Columns.Count - 2 == 1
                                                                 ? dw.alr(14763024)
                                                                 : (Columns.Count - 2) + dw.alr(14763068));
                        }
                        return str;
                    }
                    return DisplayName + dw.alr(14763108);
                }
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            Columns.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Gathers the names of the new columns together with the columns referenced by their
        /// expressions and by the position rule.
        /// </summary>
        public override void CollectColumnNames()
        {
            foreach (NameExpressionPair pair in Columns)
            {
                CollectColumnNames(pair.Name);
                pair.Expression.CollectColumnNames(RefColumnNames);
            }
            InsertPosition.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            Columns.Read(data.Element(dw.alr(14763074)));
            XElement insPosElem = data.Element(dw.alr(14763088));
            // The position element is optional; when it is absent, the rule keeps the one set in
            // the constructor.
            if (insPosElem != null)
            {
                InsertPosition.Read(insPosElem);
            }

            // Rename is passed as the fallback value for when the attribute is absent.
            this.ColumnExistsOption = data.GetXAttributeEnumValue(dw.alr(14763173), ColumnExistsOption.Rename);
        }

        public override XElement Save(string name)
        {
            XElement el = base.Save(name);
            el.Add(Columns.Save(dw.alr(14763074)));
            el.Add(InsertPosition.Save(dw.alr(14763088)));
            el.Add(XmlUtil.CreateAttribute(dw.alr(14763173), ColumnExistsOption));
            return el;
        }

        public override ActionBase Clone()
        {
            // Columns and the position rule are replaced with copies, so editing the clone leaves
            // this action unchanged; the setter points the cloned rule at the clone.
            AddColumnsAction clone = base.Clone<AddColumnsAction>();
            clone.Columns = Columns.Clone();
            clone.InsertPosition = InsertPosition.Clone();
            clone.ColumnExistsOption = ColumnExistsOption;
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(dw.alr(14763198));

            Documentation.Table table = new Documentation.Table(2);
            table.AddRow(dw.alr(14763257), dw.alr(14763211));
            foreach (NameExpressionPair pair in Columns)
            {
                // Each row pairs the column name with its expression, flagged when the expression
                // type is Constant.
                table.AddRow(new Text(ContractsUtil.ColumnName(pair.Name)),
                             new ExpressionText(pair.Expression.Value,
                                                pair.Expression.Type == TypifiedExpressionType.Constant));
            }
            step.Items.Add(table);

            step.Items.Add(new Paragraph(InsertPosition.GenerateDocumentation(dw.alr(14763228),
                                                                              dw.alr(14763319))));

            step.Items.Add(new Paragraph(dw.alr(14763327) + ColumnExistsOption.GetEnumDescription().ToLowerInvariant() +
                                         dw.alr(14763319)));
        }
    }
}
