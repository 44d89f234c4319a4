/*
 * Models a conditional rule that maps an If string to a typed Then expression, with XML
 * persistence, deep cloning and validation. RuleCollection validates the set as a whole: it must
 * be non-empty, each rule is checked on its own, and rules sharing the same If, Then value and
 * Then type are reported once per group. RuleComparer uses that same three-part key for equality
 * and hashing, so it agrees with the grouping in GetDuplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class Rule : IXmlPersistable
    {
        private string _ifValue = string.Empty;
        /// <summary>
        /// Starts as a constant expression, so a fresh rule that was never read is treated as
        /// having a constant Then by ValidateProperties.
        /// </summary>
        private TypifiedExpression _thenValue = new TypifiedExpression(TypifiedExpressionType.Constant);

        public Rule()
        {
        }

        public string If
        {
            get { return _ifValue; }
            set { _ifValue = value; }
        }

        public TypifiedExpression Then
        {
            get { return _thenValue; }
            set { _thenValue = value; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, this.If, ResourceUtil.GetString("Msg_ConnectionMapRowIfAttributeName"), false);

            // Don't allow a "Then" which is a constant with exactly the same value as the "If"; this isn't going to work!
            if (string.Compare(this.If, this.Then.Value, false) == 0 && this.Then.Type == TypifiedExpressionType.Constant)
                res.Add(ResourceUtil.GetString("Msg_ThenCannotBeAConstantWithTheSameValueAsTheIf"));
        }

        public void Read(XElement data)
        {
            this.If = XmlUtil.GetXAttributeValue(data, "If", true, false);
            // Loads into the current Then object instead of replacing it with a new one.
            this.Then.Read(data.Element("Then"));
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("If", this.If),
                this.Then.Save("Then"));
        }

        public Rule Clone()
        {
            // Then is cloned so the copy can be edited without touching this rule; If is a string
            // and needs no copy.
            return new Rule { If = this.If, Then = this.Then.Clone() };
        }

        public override string ToString()
        {
            return "Rule: " + this.If + " => " + this.Then.Value;
        }
    }

    public partial class RuleCollection : XmlPersistableCollection<Rule>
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
            get { return "Rule"; }
        }

        public void ValidateProperties(ErrorCollection res)
        {
            // An empty collection is reported, but validation still goes on; the loop and
            // duplicate check below then add nothing.
            if (!this.Any())
                res.Add(ResourceUtil.GetString("Msg_AtLeastOneRuleMustBeDefined"));

            foreach (var rule in this)
            {
                rule.ValidateProperties(res);
            }

            // Example: two rules A => x (constant) and one rule B => y give one duplicate entry,
            // so the singular Val_Row text is used.
            var duplicates = this.GetDuplicates();
            if (duplicates.Any())
            {
                var message = string.Format(ResourceUtil.GetString("Msg_ConnectionMapRowUniquenessViolation"),
                    duplicates.Count == 1 ? ResourceUtil.GetString("Val_Row") : ResourceUtil.GetString("Val_Rows"), duplicates.ToCommaDelimitedString());
                res.Add(message);
            }
        }

        public RuleCollection Clone()
        {
            return new RuleCollection(this.Select(item => item.Clone()));
        }

        public RuleCollection GetDuplicates()
        {
            // Groups on the same key as RuleComparer and keeps the first rule of each group seen
            // more than once, so three identical rules yield one entry.
            return new RuleCollection(this.GroupBy(r => Tuple.Create(r.If, r.Then.Value, r.Then.Type))
                .Where(g => g.Count() > 1).Select(item => item.First()));
        }
    }

    public class RuleComparer : IEqualityComparer<Rule>
    {
        public bool Equals(Rule x, Rule y)
        {
            // Returns false if either side is null, including when both are.
            return x != null && y != null
                && x.If == y.If
                && x.Then.Value == y.Then.Value
                && x.Then.Type == y.Then.Type;
        }

        public int GetHashCode(Rule obj)
        {
            return Tuple.Create(obj.If, obj.Then.Value, obj.Then.Type).GetHashCode();
        }
    }
}
