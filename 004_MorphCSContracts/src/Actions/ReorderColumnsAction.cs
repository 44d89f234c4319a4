/*
 * Configures a step that moves columns to new positions according to a collection of position
 * rules. The rule collection does the real work: it validates itself against the first input,
 * collects its column names, reads and writes its own XML element, and supplies the text for each
 * documentation bullet. This class wires those calls into the step's lifecycle and clones the
 * collection when the step is copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action for re-ordering columns according to specified rules.
    /// </summary>
    [DisplayName("Reorder columns")]
    [HelpTopic("reorder")]
    [MiniHelp("Re-order columns in table.")]
    [ActionCategory("Transform", new string[] { "Basic" })]
    [ActionCapability(ActionCapability.ReorderColumns)]
    public class ReorderColumnsAction : ActionBase
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReorderColumnsAction()
            : base(1, 1)
        {
            // Create the default

            this.PositionRules = new ColumnPositionRuleCollection(
				new ColumnPositionRule[] { new ColumnPositionRule() }
			);
        }

        /// <summary>
        /// Constructor with explicitly given properties.
        /// </summary>
        /// <param name="positionRules">Rules.</param>
        public ReorderColumnsAction(ColumnPositionRuleCollection positionRules)
            : base(1, 1)
        {
            // Keeps the given collection as is; it is not copied.
            this.PositionRules = positionRules;
        }

        #endregion | Constructors |

        #region Public properties

        /// <summary>
        /// Gets or sets the position rules collection.
        /// </summary>
        public ColumnPositionRuleCollection PositionRules
        {
            get { return this.positionRules; }
            set { this.positionRules = value; }
        }

        #endregion | Public properties |

        #region Public methods

        #region ActionBase overrides

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Validation is delegated entirely to the rule collection, which receives FirstInput
            // directly, without the IsFirstInputCalculated check used by the other actions here.
            this.PositionRules.ValidateProperties(res, this.FirstInput);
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

                // Chooses the description from the rule count: one rule gives fixed text, two or
                // more give formatted text (for example, 3 rules pass 3), and zero gives the
                // display name plus the no-configuration suffix.
                if (this.PositionRules.Count == 1)
                    return DisplayStrings.ActionReorderColumn;
				else if (this.PositionRules.Count > 1)
					return string.Format(DisplayStrings.ActionReorderColumns, this.PositionRules.Count);
                else
                    return this.DisplayName + DisplayStrings.NoConfigurationSuffix;
            }
        }

        #endregion | ActionBase overrides |

        #region IStepObject implementation

        public override void CollectColumnNames()
        {
            this.PositionRules.CollectColumnNames(this.RefColumnNames);
        }

        #endregion

        #region Save & Load

        public override void ReadOverride(XElement data)
        {
            // Reads into the existing rule collection rather than replacing it.
            this.PositionRules.Read(data.Element(XmlConstants.ElementPositionRules));
        }

        public override XElement Save(string name)
        {
            XElement root = base.Save(name);

            root.Add(this.PositionRules.Save(XmlConstants.ElementPositionRules));

            return root;
        }

        #endregion

        public override ActionBase Clone()
        {
            ReorderColumnsAction clone = this.Clone<ReorderColumnsAction>();

            clone.PositionRules = this.PositionRules.Clone();

            return clone;
        }

        #region Wiki documentation

        public override void GenerateDocumentation(
			Step step, 
			Appendices appendices,
            DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Original P1 & P2
			step.Description.AddText(DisplayStrings.ActionReorderReadTo);
			// Produces one unordered bullet per rule description, in the collection's order.
			step.Items.Add(new List(ListType.Unordered, this.PositionRules.GetDescriptions()));
        }

        #endregion | Wiki documentation |

        #endregion | Public methods |

        #region Private variables

        private ColumnPositionRuleCollection positionRules;

        #endregion | Private variables |
    }
}
