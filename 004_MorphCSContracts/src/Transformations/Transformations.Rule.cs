/*
 * Computes one column by testing an ordered list of if/then rules. A Rule pairs an If expression
 * string with a Then value that is either a constant or an expression. RuleCollection holds rules,
 * validates each one and reports duplicates, grouping them by If, Then.Value and Then.Type.
 * RuleComparer defines equality over the same three fields. RuleTransformation targets a new or
 * existing column through AddReplaceColumn and uses NoMatchOption, plus DefaultValue when that
 * option is UseDefault, for rows where no rule applies. It also persists these settings, describes
 * and documents them, and collects the parameter and column names the expressions use.
 */
namespace Morph.CSContracts.Transformations
{
    #region Usings
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    #endregion

    /// <summary>
    /// One condition and its result: If holds an expression expected to evaluate to bool, and Then
    /// holds the value or expression used when it does.
    /// </summary>
    public class Rule : IXmlPersistable
    {
        string @if = string.Empty;
        /// <summary>
        /// Starts as an empty constant expression.
        /// </summary>
        TypifiedExpression then = new TypifiedExpression(TypifiedExpressionType.Constant);

        public Rule()
        {
        }

        /// <summary>
        /// Gets or sets an expression which evaluates to bool. If evaluates to true, the Then part should be executed.
        /// </summary>
        public string If
        {
            get { return this.@if; }
            set { this.@if = value; }
        }

        /// <summary>
        /// Gets or sets the value to use for the column. Can contain an expression.
        /// </summary>
        public TypifiedExpression Then
        {
            get { return this.then; }
            set { this.then = value; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.If, @"If");

            // string.Compare with ignoreCase false is case-sensitive. Example: If "x" with
            // constant Then "x" is flagged, while Then "X", or an expression "x", is not.
            if (string.Compare(this.If, Then.Value, false) == 0 && Then.Type == TypifiedExpressionType.Constant)
            {
                res.Add(@"If value is the same as Then value and it is constant, rule is ignored.");
            }
        }

        public void Read(XElement data)
        {
            this.If = data.GetXAttributeValue(@"If", true);
            // Reads into the existing Then instance instead of creating a new one.
            this.Then.Read(data.Element(@"Then"));
        }

        public void ReadReferences(XElement data, Project proj)
        {
        }

        public XElement Save(string name)
        {
            XElement e = new XElement(name,
                new XAttribute(@"If", this.If),
                this.Then.Save(@"Then"));

            return e;
        }

        public Rule Clone()
        {
            // The If string can be shared because strings are immutable; Then is cloned so that
            // editing the copy's expression leaves the original alone.
            Rule r = new Rule
                     {
                         If = this.If, 
                         Then = this.Then.Clone()
                     };

            return r;
        }

        public override string ToString()
        {
            return @"If: "  + this.If + @" Then: " + Then.Value;
        }
    }

    public class RuleCollection : XmlPersistableCollection<Rule>
    {
        public RuleCollection()
        {
        }

        public RuleCollection(IEnumerable<Rule> items)
        {
            this.AddRange(items);
        }

        protected override string ElementName
        {
            get { return @"Rules"; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            // An empty collection is an error, and a new collection passes no rule to the checks
            // below.
            if (!this.Any())
            {
                res.Add(@"At least one rule must be specified.");
            }

            foreach (var rule in this)
            {
                rule.ValidateProperties(res);
            }

            //dupicates
            var duplicates = this.GetDuplicates();
            // GetDuplicates returns one representative per repeated rule, so its Count is the
            // number of distinct duplicated rules, not the number of copies.
            if (duplicates.Any())
            {
                string s = string.Format(
                    @"{0} {1} not unique: 'duplicates'.", 
                    duplicates.Count == 1 ? @"Value is" : @"Values are", 
                    duplicates.ToCommaDelimitedString());
                res.Add(s);
            }
        }

        public RuleCollection Clone()
        {
            return new RuleCollection(this.Select(rule => rule.Clone()));   
        }

        // ret = sublist
        public RuleCollection GetDuplicates()
        {
            // Groups by an anonymous key of If, Then.Value and Then.Type, which compares member by
            // member with default equality. Example: three identical rules plus one distinct rule
            // give a one-item result, the first of the three.
            return new RuleCollection(this.GroupBy(rule => new { rule.If, rule.Then.Value, rule.Then.Type }).Where(group => group.Count() > 1).Select(group => group.First()));
        }
    }

    /// <summary>
    /// Equality over the same three fields that GetDuplicates groups by, with ordinal comparison of
    /// the strings.
    /// </summary>
    public class RuleComparer : IEqualityComparer<Rule>
    {
        public RuleComparer()
        {
        }

        #region IEqualityComparer<Rule> Members

        public bool Equals(Rule x, Rule y)
        {
            // Returns false whenever either side is null, including when both are null.
            return x != null && y != null && 
                string.CompareOrdinal(x.If, y.If) == 0 && 
                string.CompareOrdinal(x.Then.Value, y.Then.Value) == 0 && 
                x.Then.Type == y.Then.Type;
        }

        public int GetHashCode(Rule obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // unchecked lets the multiply-and-add wrap on overflow instead of throwing. The result
            // is (h(If)*31 + h(Value))*31 + h(Type); a rule with a null Then hashes to h(If)
            // alone, and a null If contributes 0.
            unchecked
            {
                int hash = obj.If == null ? 0 : obj.If.GetHashCode();
                if (obj.Then != null)
                {
                    hash = (hash * 31) + (obj.Then.Value == null ? 0 : obj.Then.Value.GetHashCode());
                    hash = (hash * 31) + obj.Then.Type.GetHashCode();
                }

                return hash;
            }
        }

        #endregion
    }

    /// <summary>
    /// Fills one column, new or existing, from the ordered Rules, and falls back to NoMatchOption
    /// when no If holds.
    /// </summary>
    [HelpTopic("rule")]
    [DisplayName("Rule")]
    [MiniHelp("Multiple nested if/then/else conditions used to calculate a column.")]
    [ActionCategory("Transform", "Basic")]
    public class RuleTransformation : ActionBase
    {
        private AddReplaceColumn addReplaceColumn;
        /// <summary>
        /// A new step uses MakeEmpty, but a saved step without the attribute loads as KeepOriginal.
        /// </summary>
        private NoMatchOption noMatchOption = NoMatchOption.MakeEmpty;
        private TypifiedExpression defaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
        /// <summary>
        /// A new step starts with one blank rule, which fails the required-If check until it is
        /// filled in.
        /// </summary>
        private RuleCollection rules = new RuleCollection(new[] { new Rule() });

        public RuleTransformation()
            : base(1, 1)
        {
            // AddReplaceColumn is given this step as its owner.
            this.AddReplaceColumn = new AddReplaceColumn(this);
        }

        /// <summary>
        /// Gets or sets the parameters for the column being replaced.
        /// </summary>
        public AddReplaceColumn AddReplaceColumn
        {
            get
            {
                return this.addReplaceColumn;
            }
            set
            {
                this.addReplaceColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifing the approach to follow if none of the Ifs are true.
        /// </summary>
        public NoMatchOption NoMatchOption
        {
            get { return this.noMatchOption; }
            set { this.noMatchOption = value; }
        }

        /// <summary>
        /// Gets or sets the default value for a cell if none of the Ifs are true.
        /// </summary>
        public TypifiedExpression DefaultValue
        {
            get { return this.defaultValue; }
            set { this.defaultValue = value; }
        }

        public RuleCollection Rules
        {
            get { return this.rules; }
            set { this.rules = value; }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // Rules where the value is calculated from an expression are counted separately from constant ones.
                    List<Rule> constRules = this.Rules.Where(rule => rule.Then.Type == TypifiedExpressionType.Constant).ToList();
                    int exprRulesCount = this.Rules.Count - constRules.Count;

                    // Example of the finished text, with the values formatted by FormatValue:
                    // three rules whose Then parts are constants A and B plus one expression give
                    // "Process field X using 3 rules, e.g. A, B and 1 more. Some computed from
                    // matching values."
                    string d = @"Process field " + this.AddReplaceColumn.ColumnName.ColumnName() + " using " + Rules.Count + " rule";

                    if (Rules.Count == 1)
                    {
                        d += @", e.g.";
                        // A single rule is either shown by its constant value or summarised as
                        // computed.
                        if (exprRulesCount > 0)
                        {
                            d += " based on computed values.";
                        }
                        else
                        {
                            d += " " + constRules[0].Then.Value.FormatValue();
                        }
                    }
                    else
                    {
                        d += @"s, e.g.";

                        // With several rules and none constant, only the total count is reported
                        // as computed.
                        if (constRules.Count == 0)
                        {
                            d += " " + Rules.Count + " based on computed values.";
                        }
                        else if (constRules.Count == 1)
                        {
                            d += " " + constRules[0].Then.Value.FormatValue();
                            // With more than one rule and only one constant among them, at least
                            // one rule is computed, so this branch always appends the computed
                            // count.
                            if (exprRulesCount > 0)
                            {
                                d += ", " + exprRulesCount + " based on computed values.";
                            }
                        }
                        else
                        {
                            d += " " + constRules[0].Then.Value.FormatValue() + ", " + constRules[1].Then.Value.FormatValue();
                            // Exactly two rules, both constant, end right after the two values
                            // with no closing text.
                            if (Rules.Count > 2)
                            {
                                d += " and " + (Rules.Count - 2);
                                // This holds only when no rule is computed; otherwise the
                                // computed ones are mentioned.
                                if (exprRulesCount == 0)
                                {
                                    d += " more.";
                                }
                                else
                                {
                                    d += " more. Some computed from matching values.";
                                }
                            }
                        }
                    }

                    return d;
                }

                return null;
            }
        }

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // The target column is validated against the first input, which is how
            // AddReplaceColumn can judge whether the column exists.
            this.AddReplaceColumn.ValidateProperties(res, this.FirstInput, @"Column name");

            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                // The default value is checked only when it will actually be used.
                DefaultValue.ValidateProperties(res, @"Default value", true);
            }
            else if (this.NoMatchOption == NoMatchOption.KeepOriginal && this.AddReplaceColumn.IsNewColumn)
            {
                // KeepOriginal is rejected for a new column, since a new column has no original
                // value to keep.
                res.Add(@"Cannot create a new column with no matching rules and No match option set to Make Empty'.");
            }

            this.Rules.ValidateProperties(res);
        }

        public override void CollectParameterNames()
        {
            foreach (var rule in Rules)
            {
                // Parameters in If are parsed from the raw string by Syntax.CollectParamNames,
                // while Then collects its own.
                RefParameterNames.AddRange(Syntax.CollectParamNames(rule.If).ToList());     // out field
                rule.Then.CollectParameterNames(RefParameterNames);
            }

            // The default value contributes parameters only under UseDefault, the same condition
            // under which it is validated and saved.
            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                DefaultValue.CollectParameterNames(RefParameterNames);
            }
        }

        public override void CollectColumnNames()
        {
            CollectColumnNames(AddReplaceColumn.ColumnName);    // out field

            foreach (var rule in Rules)
            {
                // Field names used in the If text count as input columns, alongside those used by
                // Then.
                CollectColumnNames(Syntax.CollectFieldNames(rule.If).ToList());     // out field
                rule.Then.CollectColumnNames(RefColumnNames);
            }

            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                DefaultValue.CollectColumnNames(RefColumnNames);
            }
        }

        public override void ReadOverride(XElement data)
        {
            this.AddReplaceColumn.Read(data.Element(@"Column"));
            this.NoMatchOption = data.GetXAttributeEnumValue(@"NoMatchOption", NoMatchOption.KeepOriginal);

            // DefaultValue is read only under UseDefault; under any other option it keeps whatever
            // value it already had.
            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                this.DefaultValue.Read(data.Element(@"DefaultValue"));
            }
            
            // Rules are loaded into the existing collection instance.
            this.Rules.Read(data.Element(@"Rules"));
        }

        public override XElement Save(string name)
        {
            XElement e = base.Save(name);
            e.Add(this.AddReplaceColumn.Save(@"Column"));
            e.Add(new XAttribute(@"NoMatchOption", this.NoMatchOption));

            // Mirrors ReadOverride: a default value set while another option is active is not
            // written, so it is gone after reloading.
            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                e.Add(this.DefaultValue.Save(@"DefaultValue"));
            }
            
            e.Add(this.Rules.Save(@"Rules"));

            return e;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The opening words differ for a new column and an existing one.
            step.Description.AddText(
                this.AddReplaceColumn.IsNewColumn ? @"Calculate new column " : @"Process column ",
                null);

            step.Description.AddColumnName(this.AddReplaceColumn.ColumnName);
            step.Description.AddText(
                @" using the following rules: ",
                null);

            Table t = new Table(3);
            t.AddRow(@"Rule", @"If", @"Then");
            int n = 0;
            foreach (Rule r in this.Rules)
            {
                t.AddRow(
                    new Paragraph((++n).ToString()),  
                    new Paragraph(new ExpressionText(r.If, false)), 
                    new Paragraph(new ExpressionText(r.Then.Value, r.Then.Type == TypifiedExpressionType.Constant)));
            }
            step.Items.Add(t);

            string msg = @"When none of the rules apply, ";
            if (this.NoMatchOption == NoMatchOption.KeepOriginal)
            {
                msg += @"keep the original value.";
            }
            else if (this.NoMatchOption == NoMatchOption.MakeEmpty)
            {
                msg += @"put NULL in the column.";
            }
            else
            {
                msg += @"use a default value.";
            }

            step.Items.Add(new Paragraph(msg));

            if (this.NoMatchOption == NoMatchOption.UseDefault)
            {
                // The default expression is printed after the message only under UseDefault.
                step.AddParagraph(new ExpressionText(this.DefaultValue.Value, this.DefaultValue.Type == TypifiedExpressionType.Constant));
            }
        }
    }
}
