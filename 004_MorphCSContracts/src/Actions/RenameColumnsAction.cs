/*
 * Configures a step that renames columns through a list of source and target name pairs.
 * Validation first checks each pair in turn and stops at the first pair that produces an error. If
 * all pairs pass, it checks for duplicate sources and duplicate targets and, when the input schema
 * is known, that every source exists and that the renamed schema has no clashing names. The pair
 * list is the whole state: it is persisted as one XML element, cloned as a collection, and
 * rendered as a two-column table in the documentation.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Action for renaming columns in a table.
    /// </summary>
    [DisplayName("Rename columns")]
    [HelpTopic("rename")]
    [MiniHelp("Rename one or more columns.")]
    [ActionCategory("Transform", new string[] { "Basic" })]
    [ActionCapability(ActionCapability.RenameColumns)]
    public class RenameColumnsAction : ActionBase, IActionWithInitializableColumn
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RenameColumnsAction() : 
			base(1, 1)
        {
			// Starts with one empty pair, which is the slot InitializeColumnName can fill.
			this.Names = new NamePairCollection(new NamePair[] { new NamePair() });
        }

        /// <summary>
        /// Constructor with explicitly given properties.
        /// </summary>
        /// <param name="names">Names.</param>
        public RenameColumnsAction(NamePairCollection names) : 
			base(1, 1)
        {
            // Keeps the given collection as is; it is not copied.
            this.Names = names;
        }

        #endregion | Constructors |

        #region Public properties

        /// <summary>
        /// Gets or sets the collection of source and target name pairs.
        /// </summary>
        public NamePairCollection Names
        {
            get { return this.names; }
            set { this.names = value; }
        }

        #endregion | Public properties |

		#region IActionWithInitializableColumn implementation

		public void InitializeColumnName(string columnName)
		{
			// Prefills the source name only in the default shape: exactly one pair with no source
			// yet. With two or more pairs nothing changes.
			if (this.Names.Count == 1 && 
				string.IsNullOrEmpty(this.Names[0].Name1))
				this.Names[0].Name1 = columnName;
		}

		#endregion | IActionWithInitializableColumn implementation |

		#region Public methods

		#region ActionBase overrides
		
		protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // An empty list adds an error but does not return early.
            if (CollectionUtil.IsListNullOrEmpty(this.Names))
                res.Add(DisplayStrings.RenameMissingNames);

            foreach (NamePair np in this.Names)
            {
                ValidationUtil.ValidateRequiredStringProperty(
					res, 
					np.Name1, 
					DisplayStrings.PropertyName1,
					false);

				ValidationUtil.ValidateRequiredStringProperty(
					res, 
					np.Name2, 
					DisplayStrings.PropertyName2,
					false);

                if (!string.IsNullOrEmpty(np.Name2))
                {
					ValidationUtil.ValidateColumnName(
						res, 
						np.Name2,
						DisplayStrings.PropertyName2);
                    // string.Compare without options is case-sensitive, so renaming "a" to "A"
                    // passes this check.
                    if (string.Compare(np.Name2, np.Name1) == 0)
                        res.Add(DisplayStrings.RenameSameSourceTarget);
                }

                // Early exit on the first error
                if (!res.IsSuccess)
                    break;
            }

            // If everything is cool so far, do extra checks
            if (res.IsSuccess)
            {
                // Do the duplicates check
                ValidationUtil.ValidateDuplicateNames(
                    res, this.Names.Names1, DisplayStrings.PropertySourceName, false);
                ValidationUtil.ValidateDuplicateNames(
                    res, this.Names.Names2, DisplayStrings.PropertyTargetName, false);

                // Check that the columns exist in the canonical input
                // (if we know it!)
                if (this.IsFirstInputCalculated)
                {
                    ValidationUtil.ValidateColumnsExistence(
						res, 
						this.FirstInput.Dataset, 
						this.Names.Names1);

                    // Additionally, check that there are no duplicates
                    var columnNames = this.FirstInput.Dataset.FieldNames.ToDictionary(_ => _, _ => _);
                    // Simulates the renamed schema: every input column first maps to itself, then
                    // each source is overwritten with its target. For example, with columns A and
                    // B, renaming A to B yields B and B, which the next call reports as a
                    // duplicate even though the targets alone are unique.
                    foreach (var np in this.Names)
                        columnNames[np.Name1] = np.Name2;
                    ValidationUtil.ValidateDuplicateNames(
                        res,
                        columnNames.Select(_ => _.Value),
						DisplayStrings.PropertySourceName,
						false);
                }
            }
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

				// With pairs present, only the first pair is spelled out and the rest are counted;
				// for example, three pairs give the first rename followed by AndMoreSuffix
				// formatted with 2.
				if (this.Names.Any())
				{
                    string res =
                        DisplayStrings.ActionRename +
                        ContractsUtil.ColumnName(this.Names[0].Name1) +
                        DisplayStrings.ActionAs +
                        ContractsUtil.ColumnName(this.Names[0].Name2);
					if (this.Names.Count > 1)
						res += string.Format(DisplayStrings.AndMoreSuffix, this.Names.Count - 1);

                    return res;
				}
				else
					return this.DisplayName + DisplayStrings.NoConfigurationSuffix;
			}
		}
		#endregion | ActionBase overrides |

		#region IStepObject implementation

		public override void CollectColumnNames()
		{
			// Registers both the source names and the target names as columns this step refers to.
			this.CollectColumnNames(
				this.Names.Select(_ => _.Name1));
			this.CollectColumnNames(
				this.Names.Select(_ => _.Name2));
		}

		#endregion

        #region Save & Load

        public override void ReadOverride(XElement data)
        {
            // Reads into the existing collection rather than replacing it.
            this.Names.Read(data.Element(XmlConstants.ElementNames));
        }

        public override XElement Save(string name)
        {
            XElement root = base.Save(name);

            root.Add(this.Names.Save(XmlConstants.ElementNames));

            return root;
        }

        #endregion

        public override ActionBase Clone()
        {
            RenameColumnsAction clone = this.Clone<RenameColumnsAction>();

            clone.Names = this.Names.Clone();

            return clone;
        }

        #region Wiki documentation

        public override void GenerateDocumentation(
			Step step, 
			Appendices appendices, 
			DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
        	// Introduces a quantity-worded sentence, then a table with a header row and one row
        	// per pair in list order.
        	step.Description.AddText(
				DisplayStrings.ActionRename +
				ContractsUtil.QuantityString(this.Names, DisplayStrings.ColumnArticle) +
				DisplayStrings.FollowingChanges);
            var table = new Documentation.Table(2);
			table.AddRow(DisplayStrings.CurrentName, DisplayStrings.NewName);
			foreach (var np in this.Names)
				table.AddRow(ContractsUtil.ColumnName(np.Name1), ContractsUtil.ColumnName(np.Name2));
			step.Items.Add(table);
		}

        #endregion | Wiki documentation |

        #endregion | Public methods |

        #region Private variables

        private NamePairCollection names;

        #endregion | Private variables |
    }
}
