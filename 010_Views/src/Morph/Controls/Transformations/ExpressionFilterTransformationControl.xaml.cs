/*
 * Edits the filter condition of an ExpressionFilterAction through the ctlCondition expression
 * editor. The condition is loaded on show, compared with the stored value for change tracking,
 * required to be non-empty, and written back on Apply.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

namespace Morph.Controls.Transformations
{
	internal partial class ExpressionFilterActionControl : ActionEditorBase
	{
		public ExpressionFilterActionControl()
		{
			InitializeComponent();
		}

		public ExpressionFilterAction CastedTransformation => (ExpressionFilterAction)(object)Action;

		public override void ShowPropertiesOverride()
		{
			Condition = CastedTransformation.Condition;
			// Column names are offered only when the first input has been calculated, since only
			// then is FirstInput.Dataset read.
			if (Action.IsFirstInputCalculated)
			{
				ctlCondition.SetColumnNames(Action.FirstInput.Dataset.FieldNames);
			}
		}

		public override void SetInitialFocus()
		{
			ctlCondition.Focus();
		}

		public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
		{
			if (Condition != CastedTransformation.Condition)
			{
				propertyChanges.Add(ResourceStrings.Lookup(1419640890), CastedTransformation.Condition, Condition);
			}
		}

		public override void Apply()
		{
			CastedTransformation.Condition = Condition;
		}

		public override bool Validate()
		{
			if (!ctlCondition.ValidateNotEmpty(ResourceStrings.Lookup(1419640890), false))
			{
				return false;
			}
			return true;
		}

		public string Condition
		{
			get
			{
				// Trimming means that leading and trailing whitespace is neither saved nor counted
				// as a change.
				return ctlCondition.Expression.Trim();
			}
			set
			{
				ctlCondition.Expression = value;
			}
		}
	}
}
