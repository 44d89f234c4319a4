/*
 * Holds the settings that one check inside a verification shares with the others: whether it is
 * used, its verdict, and texts for display and documentation. It keeps a reference to its owning
 * verification in order to reach the action's first input. Read and Save move the used flag and
 * the verdict to and from XML attributes, and Clone copies these fields into a new instance of a
 * subclass. Subclasses extend each step with their own data. IsUsedAlways must be set before Read,
 * because Read only forces IsUsed when that flag is already true.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using static Morph.CSContracts.Util.XmlUtil;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using static Morph.CSContracts.Util.EnumUtil;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions.Verify
{
    public class VerificationCondition
    {
        /// <summary>
        /// This parameterless constructor is required by the new() constraint in Clone.
        /// </summary>
        public VerificationCondition()
        {
        }

        public VerificationCondition(VerificationBase verification)
        {
            Verification = verification;
        }

        public VerificationCondition(VerificationBase verification, string displayText)
            : this(verification)
        {
            DisplayText = displayText;
        }

        VerificationBase verification;
        public VerificationBase Verification
        {
            get { return verification; }
            set { verification = value; }
        }

        public MetaDataset FirstInput
        {
            // Null when no verification or no action is attached.
            get { return Verification?.Action?.FirstInput; }
        }

        public bool IsFirstInputCalculated
        {
            get { return MetaDataset.IsCalculated(FirstInput); }
        }

        string displayText = string.Empty;
        public string DisplayText
        {
            get { return displayText; }
            set { displayText = value; }
        }

        bool isUsed;
        public bool IsUsed
        {
            get { return isUsed; }
            set { isUsed = value; }
        }

        string verdict = string.Empty;
        public string Verdict
        {
            get { return verdict; }
            set { verdict = value; }
        }

        string isUsedText = string.Empty;
        public string IsUsedText
        {
            get { return isUsedText; }
            set { isUsedText = value; }
        }

        string isUnusedText = string.Empty;
        public string IsUnusedText
        {
            get { return isUnusedText; }
            set { isUnusedText = value; }
        }

        string defaultDescription = string.Empty;
        public string DefaultDescription
        {
            get { return defaultDescription; }
            set { defaultDescription = value; }
        }

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public virtual string GetDefaultDescription(ParameterCollection parameters, MetaDataset metaDataset)
        {
            // A null or empty DefaultDescription falls back to DisplayText.
            if (string.IsNullOrEmpty(DefaultDescription))
            {
                return DisplayText;
            }

            return DefaultDescription;
        }

        /// <summary>
        /// When IsUsedAlways is false, a missing isused attribute leaves the condition unused,
        /// because false is passed as the default. The verdict is read only for used conditions; an
        /// unused one keeps its previous verdict.
        /// </summary>
        public virtual void Read(XElement data)
        {
            if (!IsUsedAlways)
            {
                IsUsed = GetXAttributeBoolValue(data, "isused", false);
            }
            else
            {
                IsUsed = true;
            }

            if (IsUsed)
            {
                Verdict = GetXAttributeValue(data, "verdict", true, false);
            }
        }

        public virtual XElement Save(string name)
        {
            var res = new XElement(name);
            // Conditions that are always used get no isused attribute, because Read sets IsUsed
            // for them itself.
            if (!IsUsedAlways)
            {
                res.Add(CreateAttribute("isused", IsUsed));
            }

            // An empty verdict is not written, and neither is the verdict of an unused condition.
            if (IsUsed && !string.IsNullOrEmpty(Verdict))
            {
                res.Add(CreateAttribute("verdict", Verdict));
            }

            return res;
        }

        public virtual void GenerateDocumentation(Step step, params string[] texts)
        {
        }

        /// <summary>
        /// Only texts[0] is used. A null or empty texts array, or an unused condition, adds
        /// nothing.
        /// </summary>
        public virtual void GenerateDocumentation(Documentation.List list, params string[] texts)
        {
            if (IsUsed && !CollectionUtil.IsListNullOrEmpty(texts))
            {
                list.AddText(texts[0]);
            }
        }

        /// <summary>
        /// Copies only the fields declared here; subclasses copy their own data after calling this
        /// method.
        /// </summary>
        public virtual T Clone<T>(VerificationBase verification)
            where T : VerificationCondition, new()
        {
            var cloned = new T();
            cloned.Verification = verification;
            cloned.IsUsed = IsUsed;
            // IsUsedAlways is set after IsUsed. When it is true its setter sets IsUsed to true
            // again, which matches the copied value anyway.
            cloned.IsUsedAlways = IsUsedAlways;
            cloned.Verdict = Verdict;
            cloned.DisplayText = DisplayText;
            cloned.IsUsedText = IsUsedText;
            cloned.IsUnusedText = IsUnusedText;
            cloned.DefaultDescription = DefaultDescription;

            return cloned;
        }

        bool isUsedAlways;
        public bool IsUsedAlways
        {
            get
            {
                return isUsedAlways;
            }
            // Setting the flag to false leaves IsUsed unchanged.
            set
            {
                isUsedAlways = value;
                if (isUsedAlways)
                {
                    IsUsed = true;
                }
            }
        }

        public static string ContainsToString(VerificationContains contains)
        {
            // Every value other than Contains maps to "not contain".
            return contains == VerificationContains.Contains ? "contain" : "not contain";
        }

        /// <summary>
        /// Every comparison other than Less is treated as greater. For example, Less with allowEqual
        /// false gives "be less than", and with allowEqual true "be less or equal than".
        /// </summary>
        public static string ComparisonToString(VerificationComparison comparison, bool allowEqual)
        {
            var res = string.Empty;
            if (comparison == VerificationComparison.Less)
            {
                res = allowEqual ? "be less or equal than" : "be less than";
            }
            else
            {
                res = allowEqual ? "be greater or equal than" : "be greater than";
            }

            return res;
        }
    }
}
