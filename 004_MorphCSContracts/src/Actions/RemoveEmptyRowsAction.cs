/*
 * Configures a step that removes rows whose values are empty or whitespace, split into three
 * regions, each switched by its own flag: leading empty rows, empty rows between the first and
 * last non-empty row, and trailing empty rows. Columns listed in IgnoreColumnNames are not
 * considered when checking a row. Validation only requires that at least one region is selected.
 * The mode, flags and ignore list are persisted to XML, copied by Clone, and combined into one
 * documentation sentence plus an optional list of ignored columns.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action for removing empty rows. 
	/// Useful for cleansing operations.
    /// </summary>
    [DisplayName("Remove empty rows")]
	[HelpTopic("removeemptyrows")]
    [MiniHelp("Remove rows where all values are empty or whitespace.")]
    [ActionCategory("Transform", new string[] { "Advanced" })]
    [ActionCapability(ActionCapability.CleanseData)]
    [ActionCapability(ActionCapability.FilterData)]
    public class RemoveEmptyRowsAction : ActionBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RemoveEmptyRowsAction()
            : base(1, 1)
        {
            // Set in the constructor, so a freshly created step already counts as edited.
            this.IsEdited = true;
        }

        #endregion | Constructors |

        #region Public properties

        /// <summary>
        /// Mode of removall (empty vs whitespace).
        /// </summary>
        public RemoveEmptyRowsMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// Gets or sets the flag whether "top" empty rows are removed.
        /// </summary>
        public bool RemoveTop
        {
            get { return this.removeTop; }
            set { this.removeTop = value; }
        }

        /// <summary>
        /// Gets or sets the flag whether the empty rows between the
        /// first and the last non-empty row are removed.
        /// </summary>
        public bool RemoveBetweenFirstAndLastNonEmpty
        {
            // Backed by the field removeCenter; the property and the field name the same middle
            // region.
            get { return this.removeCenter; }
            set { this.removeCenter = value; }
        }

        /// <summary>
        /// Gets or sets the flag whether the empty "bottom" rows are removed.
        /// </summary>
        public bool RemoveBottom
        {
            get { return this.removeBottom; }
            set { this.removeBottom = value; }
        }

        /// <summary>
        /// Gets or sets the collection of column names that are
        /// not checked for an empty row.
        /// </summary>
        public StringCollection IgnoreColumnNames
        {
            get { return this.ignoreColumnNames; }
            set { this.ignoreColumnNames = value; }
        }

        #endregion | Public properties |

        #region Public methods

        #region ActionBase overrides

		// With all three region flags false the step would select no rows to remove, so exactly
		// one error is added in that case.
		protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            if (!this.RemoveTop && 
				!this.RemoveBetweenFirstAndLastNonEmpty && 
				!this.RemoveBottom)
                res.Add(DisplayStrings.SelectToRemoveRows);
        }

        /// <summary>
        /// Gets the description of what the object does.
        /// </summary>
        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                    return null;

                // Any mode other than Empty is described as removing blank rows.
                string desc = this.Mode == RemoveEmptyRowsMode.Empty ? 
                    DisplayStrings.RemoveEmptyRows : 
                    DisplayStrings.RemoveBlankRows;

                return desc;
            }
        }

        #endregion | ActionBase overrides |

        #region Save & Load

        public override void ReadOverride(XElement data)
        {
            // When attributes are missing, Mode falls back to Empty and every region flag to true,
            // matching the field initializers.
            this.Mode = XmlUtil.GetXAttributeEnumValue<RemoveEmptyRowsMode>(
                data, XmlConstants.AttributeMode, RemoveEmptyRowsMode.Empty);
            this.RemoveTop = XmlUtil.GetXAttributeBoolValue(data, XmlConstants.AttributeRemoveTop, true);
            this.RemoveBetweenFirstAndLastNonEmpty = XmlUtil.GetXAttributeBoolValue(
				data, XmlConstants.AttributeRemoveBetweenFirstAndLastNonEmpty, true);
            this.RemoveBottom = XmlUtil.GetXAttributeBoolValue(data, XmlConstants.AttributeRemoveBottom, true);

            // Reads into the existing ignore collection instead of assigning a new one.
            this.ignoreColumnNames.Read(data.Element(XmlConstants.ElementIgnoreColumnNames));

        }

        public override XElement Save(string name)
        {
            XElement root = base.Save(name);
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeMode, this.Mode));
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeRemoveTop, this.RemoveTop));
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeRemoveBetweenFirstAndLastNonEmpty, this.RemoveBetweenFirstAndLastNonEmpty));
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeRemoveBottom, this.RemoveBottom));
            // The ignore list element is always written, even when the list is empty.
            root.Add(this.ignoreColumnNames.Save(XmlConstants.ElementIgnoreColumnNames));

            return root;

        }

        #endregion
        public override ActionBase Clone()
        {
            RemoveEmptyRowsAction clone = this.Clone<RemoveEmptyRowsAction>();

            clone.Mode = this.Mode;
            clone.RemoveTop = this.RemoveTop;
            clone.RemoveBetweenFirstAndLastNonEmpty = this.RemoveBetweenFirstAndLastNonEmpty;
            clone.RemoveBottom = this.RemoveBottom;
            // The ignore list is cloned rather than assigned by reference; the flags and the mode
            // are plain value copies.
            clone.IgnoreColumnNames = this.IgnoreColumnNames.Clone();

            return clone;
        }

        #region Wiki documentation

        public override void GenerateDocumentation(
			Step step, 
			Appendices appendices,
            DataConnectorCollection sharedDataConnectors)
        {
            // Description
			string desc;
			if (this.Mode == RemoveEmptyRowsMode.Empty)
                desc = DisplayStrings.RemoveRowsEmpty;
            else
                desc = DisplayStrings.RemoveRowsWhite;

            // Builds the region phrase. For example, with all three flags true the text becomes
            // RemoveRowsEmpty + RemoveRowsTopBottom + AndSeparator + RemoveRowsMore + SentenceEnd;
            // with only the middle flag set, no separator is inserted.
            if (this.RemoveTop && this.RemoveBottom)
                desc += DisplayStrings.RemoveRowsTopBottom;
            else if (this.RemoveTop)
                desc += DisplayStrings.RemoveRowsTop;
            else if (this.RemoveBottom)
                desc += DisplayStrings.RemoveRowsBottom;

            if (this.RemoveBetweenFirstAndLastNonEmpty)
            {
				if (this.RemoveTop || this.RemoveBottom)
					desc += DisplayStrings.AndSeparator;

				desc += DisplayStrings.RemoveRowsMore;
            }

            step.Description.AddText(desc + DisplayStrings.SentenceEnd);

            // List of ignored columns
            if (!CollectionUtil.IsListNullOrEmpty(this.IgnoreColumnNames))
			{
				step.AddParagraph(DisplayStrings.IgnoreRowsIfBlankInColumns);
				step.Items.Add(new List(ListType.Unordered, this.IgnoreColumnNames.ToColumnNames()));
			}
        }

        #endregion | Wiki documentation |

        #endregion | Public methods |

        #region Private variables

        private RemoveEmptyRowsMode mode;
        private bool removeTop = true;
        private bool removeCenter = true;
        private bool removeBottom = true;
        // A new action removes all three regions and ignores no columns.
        private StringCollection ignoreColumnNames = new StringCollection();

        #endregion | Private variables |
    }
}
