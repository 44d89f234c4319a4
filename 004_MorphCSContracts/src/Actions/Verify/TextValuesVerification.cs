/*
 * Bundles twelve text checks on a column's values into one verification step of a VerifyAction. It
 * also carries two flags that exempt empty and error values. Each public method passes the same
 * call on to every condition, so reading, saving, validating, collecting names, documenting and
 * cloning all walk the same set, and a condition added to one of them must be added to all. Read
 * and Save use matching child element names, so a saved element reads back into the same settings.
 * Each condition keeps a reference to this object, through which it reaches the action's first
 * input.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions.Verify
{
    [HelpTopic("verify-textvalues")]
    [ActionCapability(ActionCapability.VerifyData)]
    public class TextValuesVerification : VerificationBase
    {
        /// <summary>
        /// Builds every condition bound to this instance so that each can reach the action's first
        /// input through it. Nothing is read here, so the six plain conditions and Characters start
        /// unused until Read runs or a caller sets them.
        /// </summary>
        public TextValuesVerification(VerifyAction action) : base(action)
        {
            OnlyTextValues = new VerificationCondition(this, "the value is a text value");
            NoTrailingWhitespace = new VerificationCondition(this, "the value has no trailing whitespace");
            NoLeadingWhitespace = new VerificationCondition(this, "the value has no leading whitespace");
            IsNotWhitespace = new VerificationCondition(this, "the value is not whitespace only");
            NoLineBreaks = new VerificationCondition(this, "the value has no line breaks");
            NoHiddenCharacters = new VerificationCondition(this, "the value has no hidden characters");
            IsNotInCase = new VerificationConditionEnum<VerificationCase>(this, "the value is not in", string.Empty);
            TextLengthLess = new VerificationConditionNumber(this, "the value is not longer than", string.Empty, false);
            TextLengthGreater = new VerificationConditionNumber(this, "the value is not shorter than", string.Empty, false);
            Characters = new VerificationConditionCharacters(this);
            // WordsMin and WordsMax pass "words" as their third argument, where the two length
            // conditions pass an empty string.
            WordsMin = new VerificationConditionNumber(this, "the value has at least", "words", false);
            WordsMax = new VerificationConditionNumber(this, "the value has at most", "words", false);
        }

        /// <summary>
        /// The properties are settable so that Clone can replace the conditions built by the
        /// constructor with copies.
        /// </summary>
        public VerificationCondition OnlyTextValues { get; set; }
        public VerificationCondition NoTrailingWhitespace { get; set; }
        public VerificationCondition NoLeadingWhitespace { get; set; }
        public VerificationCondition IsNotWhitespace { get; set; }
        public VerificationCondition NoLineBreaks { get; set; }
        public VerificationCondition NoHiddenCharacters { get; set; }
        public VerificationConditionEnum<VerificationCase> IsNotInCase { get; set; }

        public VerificationConditionNumber TextLengthLess { get; set; }
        public VerificationConditionNumber TextLengthGreater { get; set; }

        public VerificationConditionCharacters Characters { get; set; }

        public VerificationConditionNumber WordsMin { get; set; }
        public VerificationConditionNumber WordsMax { get; set; }
        /// <summary>
        /// When true, the generated documentation says the conditions only apply to non-empty
        /// values. Read sets both flags to false when their attributes are absent.
        /// </summary>
        public bool AllowEmptyValues { get; set; }
        public bool AllowErrorValues { get; set; }

        /// <summary>
        /// Each condition appends to the same list. The six plain conditions use the base no-op and
        /// add nothing, and Characters adds its text's names only when it is used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            OnlyTextValues.CollectColumnNames(refColumnNames);
            NoTrailingWhitespace.CollectColumnNames(refColumnNames);
            NoLeadingWhitespace.CollectColumnNames(refColumnNames);
            IsNotWhitespace.CollectColumnNames(refColumnNames);
            NoLineBreaks.CollectColumnNames(refColumnNames);
            NoHiddenCharacters.CollectColumnNames(refColumnNames);
            IsNotInCase.CollectColumnNames(refColumnNames);
            TextLengthLess.CollectColumnNames(refColumnNames);
            TextLengthGreater.CollectColumnNames(refColumnNames);
            Characters.CollectColumnNames(refColumnNames);
            WordsMin.CollectColumnNames(refColumnNames);
            WordsMax.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Works like CollectColumnNames, but for parameter names. The order of the calls only sets
        /// the order in which names are appended to the list.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            OnlyTextValues.CollectParameterNames(refParameterNames);
            NoTrailingWhitespace.CollectParameterNames(refParameterNames);
            NoLeadingWhitespace.CollectParameterNames(refParameterNames);
            IsNotWhitespace.CollectParameterNames(refParameterNames);
            NoLineBreaks.CollectParameterNames(refParameterNames);
            NoHiddenCharacters.CollectParameterNames(refParameterNames);
            IsNotInCase.CollectParameterNames(refParameterNames);
            TextLengthLess.CollectParameterNames(refParameterNames);
            TextLengthGreater.CollectParameterNames(refParameterNames);
            Characters.CollectParameterNames(refParameterNames);
            WordsMin.CollectParameterNames(refParameterNames);
            WordsMax.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Every condition is checked in turn and adds its errors to the same collection. The
        /// caller therefore gets the problems of all conditions from one call.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            OnlyTextValues.ValidateProperties(res, parameters);
            NoTrailingWhitespace.ValidateProperties(res, parameters);
            NoLeadingWhitespace.ValidateProperties(res, parameters);
            IsNotWhitespace.ValidateProperties(res, parameters);
            NoLineBreaks.ValidateProperties(res, parameters);
            NoHiddenCharacters.ValidateProperties(res, parameters);
            IsNotInCase.ValidateProperties(res, parameters);

            TextLengthLess.ValidateProperties(res, parameters);
            TextLengthGreater.ValidateProperties(res, parameters);

            Characters.ValidateProperties(res, parameters);

            WordsMin.ValidateProperties(res, parameters);
            WordsMax.ValidateProperties(res, parameters);
        }

        /// <summary>
        /// XElement.Element returns null when a child is missing, and that null is handed on to the
        /// condition's Read. The names used here must match the ones Save writes.
        /// </summary>
        public override void Read(XElement data)
        {
            OnlyTextValues.Read(data.Element("onlytextvalues"));
            NoTrailingWhitespace.Read(data.Element("notrailingwhitespace"));
            NoLeadingWhitespace.Read(data.Element("noleadingwhitespace"));
            IsNotWhitespace.Read(data.Element("isnotwhitespace"));
            NoLineBreaks.Read(data.Element("nolinebreaks"));
            NoHiddenCharacters.Read(data.Element("nohiddencharacters"));
            IsNotInCase.Read(data.Element("isnotincase"));

            TextLengthLess.Read(data.Element("textlengthless"));
            TextLengthGreater.Read(data.Element("textlengthgreater"));

            Characters.Read(data.Element("characters"));

            WordsMin.Read(data.Element("wordsmin"));
            WordsMax.Read(data.Element("wordsmax"));

            // The flags are attributes of the outer element itself, not child elements like the
            // conditions.
            AllowEmptyValues = Util.XmlUtil.GetXAttributeBoolValue(data, "allowemptyvalues", false);
            AllowErrorValues = Util.XmlUtil.GetXAttributeBoolValue(data, "allowerrorvalues", false);
        }

        /// <summary>
        /// Writes each condition as a child element named as in Read, and the two flags as
        /// attributes of the returned element. Saving and then reading therefore gives back the
        /// same settings.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                OnlyTextValues.Save("onlytextvalues"),
                NoTrailingWhitespace.Save("notrailingwhitespace"),
                NoLeadingWhitespace.Save("noleadingwhitespace"),
                IsNotWhitespace.Save("isnotwhitespace"),
                NoLineBreaks.Save("nolinebreaks"),
                NoHiddenCharacters.Save("nohiddencharacters"),
                IsNotInCase.Save("isnotincase"),

                TextLengthLess.Save("textlengthless"),
                TextLengthGreater.Save("textlengthgreater"),

                Characters.Save("characters"),

                WordsMin.Save("wordsmin"),
                WordsMax.Save("wordsmax"),

                Util.XmlUtil.CreateAttribute("allowemptyvalues", AllowEmptyValues),
                Util.XmlUtil.CreateAttribute("allowerrorvalues", AllowErrorValues));
        }

        /// <summary>
        /// The list is added to the step before it is filled. A plain condition appends only its
        /// first text argument, and only when it is used.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph("If any of the following conditions is entered in any of the values, then the entire value column is marked as incorrect:");

            var list = new Documentation.List(ListType.Unordered);
            step.Items.Add(list);

            OnlyTextValues.GenerateDocumentation(list, "the value is a text value");
            NoTrailingWhitespace.GenerateDocumentation(list, "the value has no trailing whitespace");
            NoLeadingWhitespace.GenerateDocumentation(list, "the value has no leading whitespace");
            IsNotWhitespace.GenerateDocumentation(list, "the value is not whitespace only");
            NoLineBreaks.GenerateDocumentation(list, "the value has no line breaks");
            NoHiddenCharacters.GenerateDocumentation(list, "the value has no hidden characters");
            // IsNotInCase and the number conditions get a leading text in the same way. Characters
            // builds its own wording from its type, so it gets no text.
            IsNotInCase.GenerateDocumentation(list, "the value is not in");
            TextLengthLess.GenerateDocumentation(list, "the value is not longer than");
            TextLengthGreater.GenerateDocumentation(list, "the value is not shorter than");
            Characters.GenerateDocumentation(list);
            WordsMin.GenerateDocumentation(list, "the value has at least", "word");
            WordsMax.GenerateDocumentation(list, "the value has at most", "word");

            // Adds a closing paragraph only when at least one of the two flags is set.
            AddAllowEmptyAndErrorValuesToDocumentation(step, AllowEmptyValues, AllowErrorValues);
        }

        /// <summary>
        /// The constructor already builds fresh conditions, but they are replaced by clones of this
        /// object's conditions. The clones are bound to cloned rather than this, so each copy
        /// reaches the new action's first input instead of the original's.
        /// </summary>
        public override VerificationBase Clone(VerifyAction action)
        {
            var cloned = new TextValuesVerification(action);
            cloned.OnlyTextValues = OnlyTextValues.Clone<VerificationCondition>(cloned);
            cloned.NoTrailingWhitespace = NoTrailingWhitespace.Clone<VerificationCondition>(cloned);
            cloned.NoLeadingWhitespace = NoLeadingWhitespace.Clone<VerificationCondition>(cloned);
            cloned.IsNotWhitespace = IsNotWhitespace.Clone<VerificationCondition>(cloned);
            cloned.NoLineBreaks = NoLineBreaks.Clone<VerificationCondition>(cloned);
            cloned.NoHiddenCharacters = NoHiddenCharacters.Clone<VerificationCondition>(cloned);
            cloned.IsNotInCase = IsNotInCase.Clone<VerificationConditionEnum<VerificationCase>>(cloned);

            cloned.TextLengthLess = TextLengthLess.Clone<VerificationConditionNumber>(cloned);
            cloned.TextLengthGreater = TextLengthGreater.Clone<VerificationConditionNumber>(cloned);

            cloned.Characters = Characters.Clone<VerificationConditionCharacters>(cloned);

            cloned.WordsMin = WordsMin.Clone<VerificationConditionNumber>(cloned);
            cloned.WordsMax = WordsMax.Clone<VerificationConditionNumber>(cloned);

            cloned.AllowEmptyValues = AllowEmptyValues;
            cloned.AllowErrorValues = AllowErrorValues;
            return cloned;
        }
    }
}
