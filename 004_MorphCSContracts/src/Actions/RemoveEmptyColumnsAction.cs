/*
 * Configures a step that drops columns whose values are all empty or all the same, with a single
 * Mode choosing which criterion applies. Mode is the only setting: it is persisted as one XML
 * attribute and copied by Clone. Its enum description, lowercased, is spliced into both the short
 * description and the generated documentation.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action for removing empty columns (e.g. columns where there are no values or all values repeat). 
	/// Useful for cleansing operations.
    /// </summary>
    [DisplayName("Remove empty columns")]
    [HelpTopic("removeemptycolumns")]
    [MiniHelp("Remove columns where all values are the same or empty.")]
	[ActionCategory("Transform", new string[] { "Advanced" })]
    [ActionCapability(ActionCapability.CleanseData)]
    [ActionCapability(ActionCapability.RemoveColumns)]
    public class RemoveEmptyColumnsAction : ActionBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RemoveEmptyColumnsAction()
            : base(1, 1)
        {
            // Set in the constructor, so a freshly created step already counts as edited without
            // any property being changed.
            this.IsEdited = true;
        }

        #endregion | Constructors |

        #region Public properties

        /// <summary>
        /// Mode of removall.
        /// </summary>
        public RemoveEmptyColumnsMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        #endregion | Public properties |

        #region Public methods

        #region ActionBase overrides

        /// <summary>
        /// Gets the description of what the object does.
        /// </summary>
        public override string Description
        {
            get
            {
                if (!this.ArePropertiesValid)
                    return null;

                // Appends the lowercased enum description of the current Mode to the
                // RemoveAllColumns text, so adding a mode needs a description for it to read well.
                string desc = DisplayStrings.RemoveAllColumns +
                    EnumUtil.GetEnumDescription(this.Mode).ToLower();

                return desc;
            }
        }

        #endregion | ActionBase overrides |

        #region Save & Load

        public override void ReadOverride(XElement data)
        {
            // When the attribute is missing, the mode falls back to Empty.
            this.Mode = XmlUtil.GetXAttributeEnumValue<RemoveEmptyColumnsMode>(
                data, XmlConstants.AttributeMode, RemoveEmptyColumnsMode.Empty);
        }

        public override XElement Save(string name)
        {
            XElement root = base.Save(name);

            // Save the mode
            root.Add(XmlUtil.CreateAttribute(XmlConstants.AttributeMode, this.Mode));

            return root;
        }

        #endregion

        public override ActionBase Clone()
        {
            RemoveEmptyColumnsAction clone = this.Clone<RemoveEmptyColumnsAction>();

            clone.Mode = this.Mode;

            return clone;
        }

        #region Wiki documentation

        public override void GenerateDocumentation(
			Step step, 
			Appendices appendices, 
			DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Description
            step.Description.AddText(
				DisplayStrings.RemoveAllColumns +
				EnumUtil.GetEnumDescription(this.Mode).ToLower() + 
				DisplayStrings.SentenceEnd);
        }

        #endregion | Wiki documentation |

        #endregion | Public methods |

        #region Private variables

        // Has no initializer, so a new action starts with the enum's zero value, whereas
        // ReadOverride explicitly falls back to Empty when the attribute is missing.
        private RemoveEmptyColumnsMode mode;

        #endregion | Private variables |
    }
}
