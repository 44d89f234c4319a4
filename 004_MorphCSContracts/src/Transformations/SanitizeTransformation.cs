/*
 * Holds the options for a text-cleanup step. The step can remove system characters and certain
 * code points, handle tabs and line breaks according to SanitizeMode, and trim or collapse spaces.
 * It applies to all columns or to a chosen list. Each boolean flag's default on read matches its
 * field initializer, so a missing attribute gives the same value a new instance has.
 * SanitizeAllColumns controls whether the column list is used in validation, collection,
 * persistence and documentation. GenerateDocumentation adds one sentence per option in a fixed
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory(Transform.Advanced)]
    [DisplayName("Sanitize text")]
    [HelpTopic("sanitize")]
    [MiniHelp("Remove hidden system characters, extra spaces, and line breaks.")]
    public class SanitizeTransformation : ActionBase
    {
        //==============================================================================
        private bool _removeSystemCharacters = true;
        /// <summary>
        /// Starts at the enum's zero value and becomes DoNothing when the attribute is missing on
        /// read; the same holds for the line-break mode.
        /// </summary>
        private SanitizeMode _tabsMode;
        private SanitizeMode _lineBreaksMode;
        private bool _removeAsciiFeFf = true;
        private bool _trimLeadingSpaces = true;
        private bool _trimTrailingSpaces = true;
        private bool _removeRepeatingSpaces = true;

        /// <summary>
        /// While true, Columns is ignored by validation and name collection and is not saved.
        /// </summary>
        private bool _sanitizeAllColumns = true;
        private StringCollection _columns = new StringCollection();

        //==============================================================================
        public SanitizeTransformation()
            : base(1, 1)
        {
            // Sets IsEdited on construction, as SandboxTransformation does.
            IsEdited = true;
        }

        /// <summary>
        /// With reset true, the five boolean cleanup flags are turned off. The tab and line-break
        /// modes and the all-columns choice keep their defaults.
        /// </summary>
        public SanitizeTransformation(bool reset) : this()
        {
            if (reset)
            {
                RemoveSystemCharacters = false;
                RemoveAsciiFeFf = false;
                TrimLeadingSpaces = false;
                TrimTrailingSpaces = false;
                RemoveRepeatingSpaces = false;
            }
        }

        public bool RemoveSystemCharacters
        {
            get { return _removeSystemCharacters; }
            set { _removeSystemCharacters = value; }
        }

        public SanitizeMode TabsMode
        {
            get { return _tabsMode; }
            set { _tabsMode = value; }
        }

        public SanitizeMode LineBreaksMode
        {
            get { return _lineBreaksMode; }
            set { _lineBreaksMode = value; }
        }

        public bool RemoveAsciiFeFf
        {
            get { return _removeAsciiFeFf; }
            set { _removeAsciiFeFf = value; }
        }

        public bool TrimLeadingSpaces
        {
            get { return _trimLeadingSpaces; }
            set { _trimLeadingSpaces = value; }
        }

        public bool TrimTrailingSpaces
        {
            get { return _trimTrailingSpaces; }
            set { _trimTrailingSpaces = value; }
        }

        public bool RemoveRepeatingSpaces
        {
            get { return _removeRepeatingSpaces; }
            set { _removeRepeatingSpaces = value; }
        }

        public bool SanitizeAllColumns
        {
            get { return _sanitizeAllColumns; }
            set { _sanitizeAllColumns = value; }
        }

        public StringCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        //==============================================================================
        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            // Column checks apply only to an explicit list. Existence is checked only after the
            // first input has been calculated.
            if (!SanitizeAllColumns)
            {
                if (!Columns.Any())
                    res.Add("Columns are not defined. Check option 'Sanitize all columns'");
                if (IsFirstInputCalculated)
                {
                    Util.ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, Columns);
                }
            }
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (SanitizeAllColumns)
                        return "Sanitize all columns.";
                    // One and two columns are named in full. From three columns on, the first two
                    // are named and Count - 2 gives the rest; with four columns the text ends "and
                    // 2 more."
                    if (Columns.Count == 1)
                        return "Sanitize column " + ContractsUtil.ColumnName(Columns[0]);
                    if (Columns.Count == 2)
                        return "Sanitize column " + ContractsUtil.ColumnName(Columns[0]) + " and " + ContractsUtil.ColumnName(Columns[1]);
                    return string.Format("Sanitize columns {0}, {1} and {2} more.", ContractsUtil.ColumnName(Columns[0]), ContractsUtil.ColumnName(Columns[1]), Columns.Count - 2);
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // Only an explicit column list adds names; all-columns mode adds none.
            if (!SanitizeAllColumns)
                CollectColumnNames(Columns);
        }

        public override void ReadOverride(XElement data)
        {
            RemoveSystemCharacters = XmlUtil.GetXAttributeBoolValue(data, "removeSystemCharacters", true);
            TabsMode = XmlUtil.GetXAttributeEnumValue<SanitizeMode>(data, "tabsMode", SanitizeMode.DoNothing);
            LineBreaksMode = XmlUtil.GetXAttributeEnumValue<SanitizeMode>(data, "lineBreaksMode", SanitizeMode.DoNothing);
            RemoveAsciiFeFf = XmlUtil.GetXAttributeBoolValue(data, "removeAsciiFeFf", true);
            TrimLeadingSpaces = XmlUtil.GetXAttributeBoolValue(data, "trimLeadingSpaces", true);
            TrimTrailingSpaces = XmlUtil.GetXAttributeBoolValue(data, "trimTrailingSpaces", true);
            RemoveRepeatingSpaces = XmlUtil.GetXAttributeBoolValue(data, "removeRepeatingSpaces", true);
            SanitizeAllColumns = XmlUtil.GetXAttributeBoolValue(data, "sanitizeAllColumns", true);
            // The column list lives in a "SanitizeColumns" element, the same name Save writes, and
            // is read only when not sanitizing all columns.
            if (!SanitizeAllColumns)
                Columns.Read(data.Element("SanitizeColumns"));
        }

        public override XElement Save(string name)
        {
            var action = base.Save(name);
            action.Add(new XAttribute("removeSystemCharacters", RemoveSystemCharacters));
            // The enum modes are written by name so the enum reader can parse them back.
            action.Add(new XAttribute("tabsMode", TabsMode));
            action.Add(new XAttribute("lineBreaksMode", LineBreaksMode));
            action.Add(new XAttribute("removeAsciiFeFf", RemoveAsciiFeFf));
            action.Add(new XAttribute("trimLeadingSpaces", TrimLeadingSpaces));
            action.Add(new XAttribute("trimTrailingSpaces", TrimTrailingSpaces));
            action.Add(new XAttribute("removeRepeatingSpaces", RemoveRepeatingSpaces));
            action.Add(new XAttribute("sanitizeAllColumns", SanitizeAllColumns));
            if (!SanitizeAllColumns)
                action.Add(Columns.Save("SanitizeColumns"));
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText("Remove hidden system characters, extra spaces, and line breaks.");
            // Each sentence starts with a space so they join into one description. Tabs and new
            // lines are always described, even when kept.
            if (RemoveSystemCharacters)
                step.Description.AddText(" Remove characters <$21, $7F-$9F> and $A0 used instead of spaces.");
            step.Description.AddText(getSanitizeText(TabsMode, "tabs"));
            step.Description.AddText(getSanitizeText(LineBreaksMode, "new lines"));
            if (RemoveAsciiFeFf)
                step.Description.AddText(" Remove characters <$FE, $FF>.");
            if (TrimLeadingSpaces)
                step.Description.AddText(" Trim leading spaces.");
            if (TrimTrailingSpaces)
                step.Description.AddText(" Trim trailing spaces.");
            if (RemoveRepeatingSpaces)
                step.Description.AddText(" Remove repeating spaces.");
            // For all columns the method ends after this sentence. Otherwise a separate paragraph
            // and an unordered list of the chosen columns follow.
            if (SanitizeAllColumns)
            {
                step.Description.AddText(" Apply these settings to all columns.");
                return;
            }
            step.AddParagraph("Apply these settings to the following columns:");
            step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, Columns));
        }

        /// <summary>
        /// Maps DoNothing to "Keep" and Remove to "Remove". Any other mode gets the
        /// replace-with-spaces wording. For example, Remove with "tabs" gives " Remove tabs.".
        /// </summary>
        private string getSanitizeText(SanitizeMode mode, string targetName)
        {
            if (mode == SanitizeMode.DoNothing)
                return " Keep " + targetName + ".";
            if (mode == SanitizeMode.Remove)
                return " Remove " + targetName + ".";
            return " Remove " + targetName + " and replace them with spaces.";
        }
    }
}
