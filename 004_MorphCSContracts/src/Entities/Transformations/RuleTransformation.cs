/*
 * Sets one target column, new or existing, from an ordered list of If/Then rules, with a fallback
 * for rows that match no rule. AddReplaceColumn names the column, Rules holds the rows,
 * NoMatchOption picks the fallback and DefaultValue holds the fallback expression. Validation,
 * parameter and column collection, XML read and save, and documentation all check NoMatchOption,
 * and they touch DefaultValue only when it is UseDefault. ReadOverride loads data into the objects
 * the constructor created, so those objects must already exist before reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Controls;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Execution;
using Morph.CSContracts.Execution.Indicator;
using Morph.CSContracts.Presentation;
using Morph.CSContracts.Visitor;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Implements the 'Rule' transformation.
    /// In this transformation, you specify a rule with If/Then rows.
    /// </summary>
    [HelpTopic("rule")]
    [MiniHelp("Multiple nested if/then/else conditions used to calculate a column.")]
    [DisplayName("Rule")]
    [Tags("Basic")]
    public class RuleTransformation : TransformationBase
    {
        /// <summary>
        /// Backing fields for the four public properties. The constructor fills all four, but the
        /// setters accept any value, including null.
        /// </summary>
        private AddReplaceColumn _addReplaceColumn;
        private NoMatchOption _noMatchOption;
        private TypifiedExpression _defaultValue;
        private RuleCollection _rules;

        /// <summary>
        /// Creates an empty transformation.
        /// </summary>
        public RuleTransformation()
            : base(1, 1)
        {
            // The helper is given a reference to this transformation, and later validation,
            // reading and saving of the target column go through it.
            this.AddReplaceColumn = new AddReplaceColumn(this);
            // A new transformation starts with one blank rule, so there is a row to edit. Its
            // empty If is reported by the required-string check in Rule.ValidateProperties.
            Rules = new RuleCollection(new[] { new Rule() });
            NoMatchOption = NoMatchOption.MakeEmpty;
            // DefaultValue is created even though MakeEmpty does not use it. ReadOverride calls
            // DefaultValue.Read on this existing instance when the saved option is UseDefault, so
            // it must not be null.
            DefaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
        }

        /// <summary>
        /// Instance of the AddReplaceColumn class.
        /// </summary>
        public AddReplaceColumn AddReplaceColumn
        {
            get
            {
                return _addReplaceColumn;
            }
            set 
            {
                _addReplaceColumn = value;
            }
        }

        /// <summary>
        /// Option to be applied when no match is found for row condition.
        /// </summary>
        public NoMatchOption NoMatchOption 
        { 
            get
            {
                return _noMatchOption;
            }
            set
            {
                _noMatchOption = value;
            }
        }

        /// <summary>
        /// Default value if no match is found for row condition.
        /// </summary>
        public TypifiedExpression DefaultValue 
        { 
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        /// <summary>
        /// Collection of rules with conditions.
        /// </summary>
        public RuleCollection Rules 
        { 
            get
            {
                return _rules;
            }
            set
            {
                _rules = value;
            }
        }

        /// <summary>
        /// Returns a description of the transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Rules whose Then is a constant count as fixed settings, and all other rules
                    // count as expressions. For example, with Thens [const A, expr, const B,
                    // expr], setColRules holds [A, B] and nonSetColRules is 2.
                    List<Rule> setColRules = Rules.Where(r => r.Then.Type == TypifiedExpressionType.Constant).ToList();
                    int nonSetColRules = Rules.Count - setColRules.Count;

                    string description = Captions.RuleDescriptionPrefix + ContractsUtil.ColumnName(AddReplaceColumn.ColumnName) + Captions.SetDescriptionPart + Rules.Count;
                    // With exactly one rule, either it is an expression (nonSetColRules is 1) or
                    // setColRules holds exactly that rule, so index 0 is valid in the else branch.
                    if (Rules.Count == 1)
                    {
                        // only 1 row
                        description += Captions.RowDescriptionPart;
                        if (nonSetColRules > 0)
                        {
                            // the only row has expressions
                            description += Captions.SpecifiedBy;
                        }
                        else
                        {
                            // the only row contains a setting
                            description += ContractsUtil.FormatValue(setColRules[0].Then.Value);
                        }
                    }
                    else
                    {
                        description += Captions.RowsDescriptionPart;

                        // For several rules, the text names up to two constant values, taken from
                        // the first two constant rules in list order and not necessarily from
                        // rules 1 and 2.
                        if (setColRules.Count == 0)
                        {
                            description += nonSetColRules + Captions.SpecifiedByExpressions;
                        }
                        else if (setColRules.Count == 1)
                        {
                            description += ContractsUtil.FormatValue(setColRules[0].Then.Value);
                            if (nonSetColRules > 0)
                            {
                                description += Captions.PointSeparator + nonSetColRules + Captions.SpecifiedByExpressions;
                            }
                        }
                        else
                        {
                            description += ContractsUtil.FormatValue(setColRules[0].Then.Value) + Captions.CommaSeparator + ContractsUtil.FormatValue(setColRules[1].Then.Value);
                            // Only the two named values are left out of the trailing count. In the
                            // four-rule example above, the text reads A, B, 2, and because
                            // nonSetColRules (2) equals Rules.Count - 2 (2), the expressions
                            // caption follows. With three constants and two expressions, 2 differs
                            // from 3, so the others caption is used instead.
                            if (Rules.Count > 2)
                            {
                                description += Captions.CommaSpace + (Rules.Count - 2);
                                // This holds only when all remaining rules are expressions.
                                // Otherwise "others" is appended.
                                if (nonSetColRules == (Rules.Count - 2))
                                {
                                    description += Captions.SpecifiedByExpressions;
                                }
                                else
                                {
                                    description += Captions.OthersPart;
                                }
                            }
                        }
                    }
                    return description;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Checks if properties in the transformation are valid.
        /// </summary>
        /// <param name="proj">Project.</param>
        /// <param name="res">Result with errors.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The target column is checked against the first input. Every other check adds to the
            // same collection, so all errors are reported together.
            this.AddReplaceColumn.ValidateProperties(res, FirstInput, Captions.Column);
            // The default expression is required only when it will be used. A new column has no
            // existing values, so KeepOriginal is rejected for it.
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                DefaultValue.ValidateProperties(res, Captions.SettingWhenNoMatchFound, true);
            }
            else if (NoMatchOption == NoMatchOption.KeepOriginal && AddReplaceColumn.IsNewColumn)
            {
                res.Add(Captions.AModifiedColumnCanNotBeEmpty);
            }
            // Rule checks come last and report an empty list, each invalid row, and rows repeated
            // with the same If, Then value and Then type.
            Rules.ValidateProperties(res);
        }

        /// <summary>
        /// Collects parameter names used by transformations.
        /// </summary>
        public override void CollectParameterNames()
        {
            foreach (Rule rule in Rules)
            {
                // If is a plain string, so its parameters are found by parsing it with Syntax.
                // Then is a TypifiedExpression and adds its own parameters.
                RefParameterNames.AddRange(Syntax.CollectParamNames(rule.If).ToList());
                rule.Then.CollectParameterNames(RefParameterNames);
            }
            // An unused default contributes no parameters, even though a DefaultValue object is
            // always present.
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                DefaultValue.CollectParameterNames(RefParameterNames);
            }
        }

        /// <summary>
        /// Collects column names used by transformations.
        /// </summary>
        public override void CollectColumnNames()
        {
            // The target column counts as a used column, along with the fields referenced in each
            // condition and result.
            CollectColumnNames(this.AddReplaceColumn.ColumnName);

            foreach (Rule rule in Rules)
            {
                CollectColumnNames(Syntax.CollectFieldNames(rule.If).ToList());
                rule.Then.CollectColumnNames(RefColumnNames);
            }
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                DefaultValue.CollectColumnNames(RefColumnNames);
            }
        }

        /// <summary>
        /// Read attributes from xml.
        /// </summary>
        /// <param name="data">XML element in the configuration file with information about transformations.</param>
        public override void ReadOverride(XElement data)
        {
            // The option must be read before DefaultValue, because it decides whether a default
            // element is loaded at all. If the attribute is missing, the option becomes
            // KeepOriginal, while a freshly constructed instance starts with MakeEmpty.
            this.AddReplaceColumn.Read(data.Element(XmlTags.ColumnTag));
            this.NoMatchOption = data.GetXAttributeEnumValue<NoMatchOption>(XmlTags.NoMatchOption, NoMatchOption.KeepOriginal);
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                // For other options, DefaultValue keeps whatever value it already holds and is not
                // reset.
                DefaultValue.Read(data.Element(XmlTags.DefaultValueTag));
            }
            // Rules.Read loads into the existing collection, which the constructor seeded with one
            // blank rule.
            Rules.Read(data.Element(XmlTags.RulesTag));
        }

        /// <summary>
        /// Save attributes in the xml.
        /// </summary>
        /// <param name="name">Name of the element in xml.</param>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);

            res.Add(this.AddReplaceColumn.Save(XmlTags.ColumnTag));

            // Save mirrors ReadOverride: the default element is written only under UseDefault, so
            // a read after a save restores the same option and default.
            res.Add(new XAttribute(XmlTags.NoMatchOption, NoMatchOption));
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                res.Add(DefaultValue.Save(XmlTags.DefaultValueTag));
            }

            res.Add(Rules.Save(XmlTags.RulesTag));

            return res;
        }

        /// <summary>
        /// Creates a copy of the transformation.
        /// </summary>
        public override TransformationBase Clone()
        {
            // The object initializer runs after the parameterless constructor, so the defaults it
            // creates are replaced. The option is copied directly and every other part is copied
            // through its own Clone.
            return new RuleTransformation
            {
                AddReplaceColumn = this.AddReplaceColumn.Clone(),
                NoMatchOption = this.NoMatchOption,
                DefaultValue = DefaultValue.Clone(),
                Rules = Rules.Clone()
            };
        }

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        /// <param name="step">Documentation step.</param>
        public override void GenerateDocumentation(Step step)
        {
            // The opening text depends on whether the target is a new column or an existing one.
            step.Description.AddText(this.AddReplaceColumn.IsNewColumn ? Captions.AddNewColumnDescription : Captions.ModifiesColumnDescription);
            step.Description.AddColumnName(this.AddReplaceColumn.ColumnName);
            step.Description.AddText(Captions.ReplaceColumnTransformation_WithAValueBasedOnAConditionalRule);

            Table table = new Table(3);
            table.AddRow(Captions.Order, Captions.IfConditionIsTrue, Captions.ThenReturnTheValue);
            // Rows are numbered from 1 in list order, because the pre-increment happens before
            // each row is written.
            int i = 0;
            foreach (Rule rule in Rules)
            {
                table.AddRow(new Paragraph((++i).ToString()),
                             new Paragraph(new ExpressionText(rule.If, false)),
                             new Paragraph(new ExpressionText(rule.Then.Value, rule.Then.Type == TypifiedExpressionType.Constant)));
            }
            step.Items.Add(table);

            string reqResearch = Captions.IfNoConditionsAreMetRequireResearch;
            // The final else covers every other option, including UseDefault, whose default
            // expression is then added as a separate paragraph below.
            if (NoMatchOption == NoMatchOption.KeepOriginal)
            {
                reqResearch += Captions.IfNoValueIsSetKeepOriginal;
            }
            else if (NoMatchOption == NoMatchOption.MakeEmpty)
            {
                reqResearch += Captions.IfNoValueIsSetNA;
            }
            else
            {
                reqResearch += Captions.IfNoValueIsSetError;
            }
            step.Items.Add(new Paragraph(reqResearch));
            if (NoMatchOption == NoMatchOption.UseDefault)
            {
                step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
            }
        }
    }
}
