/*
 * Adds a text-content check to a verification: the value must or must not contain a text that is
 * given directly, by a parameter or as the first value. The contains mode and the text are read,
 * saved, collected and validated only when the condition is used. In Read and Save, the base class
 * handles the used flag first.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using static Morph.CSContracts.Util.XmlUtil;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions.Verify
{
    public class VerificationConditionCharacters : VerificationCondition
    {
        public VerificationConditionCharacters()
            : base()
        {
            // Both constructors set the display text, which GetDefaultDescription places between
            // the contains phrase and the text.
            DisplayText = "the value";
        }

        public VerificationConditionCharacters(VerificationBase verification)
            : base(verification)
        {
            DisplayText = "the value";
        }

        VerificationContains contains = VerificationContains.Contains;
        public VerificationContains Contains
        {
            get { return contains; }
            set { contains = value; }
        }

        TypifiedText characters = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText Characters
        {
            get { return characters; }
            set { characters = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            if (IsUsed)
            {
                Characters.CollectColumnNames(refColumnNames);
            }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            if (IsUsed)
            {
                Characters.CollectParameterNames(refParameterNames);
            }
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            if (IsUsed)
            {
                // Runs only when the condition is used, and passes the first input along with the
                // parameters.
                Characters.ValidateProperties(res, "characters", true, parameters, FirstInput);
            }
        }

        public override string GetDefaultDescription(ParameterCollection parameters, MetaDataset metaDataset)
        {
            // IsUsed is not checked here, and a null text value throws. Otherwise the result joins
            // three parts with spaces: the contains phrase passed through UppercaseFirst,
            // DisplayText, and the result passed through InDoubleQuotes.
            var result = Characters.GetTextValue(parameters, metaDataset, true);
            if (result == null)
            {
                throw new System.Exception("If this verification is used then at least the characters, their use or the condition for its use have to be set and defined by: option, parameter or input value.");
            }
            else
            {
                return $"{ContainsToString(Contains).UppercaseFirst()} {DisplayText} {result.InDoubleQuotes()}";
            }
        }

        public override void Read(XElement data)
        {
            // base.Read runs first so that IsUsed is known before the mode and the text are read.
            // A missing contains attribute falls back to Contains.
            base.Read(data);
            if (IsUsed)
            {
                Contains = GetXAttributeEnumValue(data, "contains", VerificationContains.Contains);
                Characters.Read(data.Element("characters"));
            }
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            if (IsUsed)
            {
                res.Add(CreateAttribute("contains", Contains));
                res.Add(Characters.Save("characters"));
            }

            return res;
        }

        public override void GenerateDocumentation(Documentation.List list, params string[] texts)
        {
            if (IsUsed)
            {
                var contains = ContainsToString(Contains);

                var text = string.Empty;
                // Each text type gets its own wording. For any other type the text stays empty,
                // and that empty text is still added to the list.
                if (Characters.Type == TypifiedTextType.Text)
                {
                    text = "the value must " + contains + " the text characters " + Characters.ToString("\"", "\"", false, string.Empty);
                }
                else if (Characters.Type == TypifiedTextType.Parameter)
                {
                    text = "the value must " + contains + " the text of the parameter " + Characters.ToString(string.Empty, "\"", false, string.Empty);
                }
                else if (Characters.Type == TypifiedTextType.FirstValue)
                {
                    text = "the value must " + contains + " the first value " + Characters.ToString(string.Empty, "\"", false, string.Empty);
                }

                list.AddText(text);
            }
        }

        /// <summary>
        /// Always builds a VerificationConditionCharacters, whatever T is, so "as T" gives null
        /// when T is not compatible with it. The text is set from Characters.Clone().
        /// </summary>
        public override T Clone<T>(VerificationBase verification)
        {
            var cloned = base.Clone<VerificationConditionCharacters>(verification);
            cloned.Characters = Characters.Clone();
            cloned.Contains = Contains;

            return cloned as T;
        }
    }
}
