namespace Editors
{
	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Util;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	/// <summary>
	/// Interaction logic for ExecutionConditionEditor.xaml
	/// </summary>
	/// <seealso cref="System.Windows.Controls.UserControl" />
	/// <seealso cref="System.Windows.Markup.IComponentConnector" />
	internal sealed partial class ExecutionConditionEditor : UserControl, IComponentConnector
	{
		/// <summary>
		/// The execution condition
		/// </summary>
		private ExecutionCondition _executionCondition;

		/// <summary>
		/// The parent editor
		/// </summary>
		private ActionEditorControl _parentEditor;

		/// <summary>
		/// Gets or sets the always execute content.
		/// </summary>
		/// <value>
		/// The always execute content.
		/// </value>
		public string AlwaysExecuteContent
		{
			get
			{
				return AlwaysRadio.Content.ToString();
			}

			set
			{
				AlwaysRadio.Content = value;
			}
		}

		/// <summary>
		/// Gets or sets the execute until failure content.
		/// </summary>
		/// <value>
		/// The execute until failure content.
		/// </value>
		public string SuccessLabel
		{
			get
			{
				return SuccessRadio.Content.ToString();
			}

			set
			{
				SuccessRadio.Content = value;
			}
		}

		/// <summary>
		/// Gets or sets the execute while true content.
		/// </summary>
		/// <value>
		/// The execute while true content.
		/// </value>
		public string ExecuteWhileTrueContent
		{
			get
			{
				return ExpressionRadio.Content.ToString();
			}

			set
			{
				ExpressionRadio.Content = value;
			}
		}

		/// <summary>
		/// Gets or sets the execute if empty content.
		/// </summary>
		/// <value>
		/// The execute if empty content.
		/// </value>
		public string ElseLabel
		{
			get
			{
				return ElseRadio.Content.ToString();
			}

			set
			{
				ElseRadio.Content = value;
			}
		}

		/// <summary>
		/// Gets or sets the table empty prompt.
		/// </summary>
		/// <value>
		/// The table empty prompt.
		/// </value>
		public string EmptyTableOption
		{
			get
			{
				return EmptyTableComboBox.Caption;
			}

			set
			{
				EmptyTableComboBox.Caption = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecutionConditionEditor"/> class.
		/// </summary>
		public ExecutionConditionEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Sets the data.
		/// </summary>
		private void SetData()
		{
			// Setting the radio fires its Checked handler, which runs UpdateView before the
			// expression and empty-table values are loaded; the call at the end refreshes the view
			// with everything in place.
			SetExecutionConditionType(GetCondition().ConditionType);
			SetExecuteConditionValue(GetCondition().Condition);
			SetExecuteIfTableIsEmpty(GetCondition().ExecuteIfTableIsEmpty);

			UpdateView();
		}

		/// <summary>
		/// Compares the display with underling data.
		/// </summary>
		/// <param name="diffList">The difference list.</param>
		public void ReportChanges(ButtonState diffList)
		{
			// Expression and empty-table values are compared even when the chosen type does not
			// use them, so edits left in a hidden panel still show as changes.
			if (GetExecutionConditionType() != GetCondition().ConditionType)
			{
				diffList.AddDifference(GetCondition(), StringTable.Get(1647308148), GetCondition().ConditionType, GetExecutionConditionType());
			}
			// Strings are compared by value with the string operator, so null and empty count as
			// different.
			if (ExecuteConditionValue() != GetCondition().Condition)
			{
				diffList.AddDifference(GetCondition(), StringTable.Get(1647308184), GetCondition().Condition, ExecuteConditionValue());
			}
			if (ExecuteIfTableIsEmpty() != GetCondition().ExecuteIfTableIsEmpty)
			{
				diffList.AddDifference(GetCondition(), StringTable.Get(1647308200), GetCondition().ExecuteIfTableIsEmpty, ExecuteIfTableIsEmpty());
			}
		}

		/// <summary>
		/// Pushes the display to underling data.
		/// </summary>
		public void ApplyToCondition()
		{
			GetCondition().ConditionType = GetExecutionConditionType();
			// Only the expression types write the expression and empty-table flag; for the other
			// types the stored values are kept as they were.
			if (HelperUtil.IsOneOf(GetExecutionConditionType(), ExecutionConditionType.Value, ExecutionConditionType.ExecutionConditionIfTableEmptyOrStringConditionEvaluatesToTrue))
			{
				GetCondition().Condition = ExecuteConditionValue();
				GetCondition().ExecuteIfTableIsEmpty = ExecuteIfTableIsEmpty();
			}
		}

		/// <summary>
		/// Verifies the current user input.
		/// </summary>
		/// <returns></returns>
		public bool IsValid()
		{
			// Only the expression types need a valid expression; the other types pass whatever the
			// box holds.
			if (HelperUtil.IsOneOf(GetExecutionConditionType(), ExecutionConditionType.Value, ExecutionConditionType.ExecutionConditionIfTableEmptyOrStringConditionEvaluatesToTrue)
				&& !ExpressionEditor.VerifyInputs(StringTable.Get(1647308184), false))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes the available source data names to the expression editor.
		/// </summary>
		/// <param name="localDataDefinitions">The local data definitions.</param>
		public void SetExpressionSuggestions(IEnumerable<string> localDataDefinitions)
		{
			ExpressionEditor.AddToAvailableSourceData(localDataDefinitions);
		}

		/// <summary>
		/// Updates the view.
		/// </summary>
		private void UpdateView()
		{
			// -1 means the condition panel is hidden because the chosen type uses no expression.
			int newGridRow = -1;
			int runTaskRow = Grid.GetRow(ConditionPanel);

			if (GetExecutionConditionType() == ExecutionConditionType.Value)
			{
				// The panel sits directly under the radio whose type it belongs to: row 3 for the
				// expression type, row 5 for the table-empty type. The root grid defines six rows,
				// so both exist.
				newGridRow = Grid.GetRow(ExpressionRadio) + 1;
			}
			else if (GetExecutionConditionType() == ExecutionConditionType.ExecutionConditionIfTableEmptyOrStringConditionEvaluatesToTrue)
			{
				newGridRow = Grid.GetRow(ElseRadio) + 1;
			}

			// The panel is moved only when its row differs, which avoids removing and re-adding it
			// on every radio change.
			if (newGridRow > -1 && newGridRow != runTaskRow)
			{
				RootGrid.Children.Remove(ConditionPanel);
				WpfUtil.AddToGrid(ConditionPanel, RootGrid, 0, newGridRow, 2, 1);
			}

			WpfUtil.SetVisibility(newGridRow > -1, ConditionPanel);

			// The parent may not be set yet while SetCondition loads data, hence the null check.
			GetParentEditor()?.UpdateControl();
		}

		/// <summary>
		/// Gets the execution condition.
		/// </summary>
		/// <returns></returns>
		public ExecutionCondition GetCondition()
		{
			return _executionCondition;
		}

		/// <summary>
		/// Sets the execution condition.
		/// </summary>
		/// <param name="executionCondition">The execution condition.</param>
		public void SetCondition(ExecutionCondition executionCondition)
		{
			_executionCondition = executionCondition;
			SetData();
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <returns></returns>
		public ActionEditorControl GetParentEditor()
		{
			return _parentEditor;
		}

		/// <summary>
		/// Sets the parent.
		/// </summary>
		/// <param name="parentEditor">The parent editor.</param>
		public void SetParentEditor(ActionEditorControl parentEditor)
		{
			_parentEditor = parentEditor;
		}

		/// <summary>
		/// Executions the radio button checked.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void ExecutionRadioButtonChecked(object sender, RoutedEventArgs e)
		{
			UpdateView();
		}

		/// <summary>
		/// Gets the type of the execution condition.
		/// </summary>
		/// <returns></returns>
		private ExecutionConditionType GetExecutionConditionType()
		{
			// Checked radios are tested in order and the last type is the fallback, so with no
			// radio checked the table-empty type is returned. Value throws if a radio is
			// indeterminate.
			return AlwaysRadio.IsChecked.Value ? ExecutionConditionType.AlwaysRun :
			SuccessRadio.IsChecked.Value ? ExecutionConditionType.ExecuteUntilFailure :
			ExpressionRadio.IsChecked.Value ? ExecutionConditionType.Value : ExecutionConditionType.ExecutionConditionIfTableEmptyOrStringConditionEvaluatesToTrue;
		}

		/// <summary>
		/// Sets the type of the execution condition.
		/// </summary>
		/// <param name="value">The value.</param>
		private void SetExecutionConditionType(ExecutionConditionType value)
		{
			// Unknown types check no radio, so the previous selection stays.
			switch (value)
			{
				case ExecutionConditionType.AlwaysRun:
					AlwaysRadio.IsChecked = (true);
					break;

				case ExecutionConditionType.ExecuteUntilFailure:
					SuccessRadio.IsChecked = (true);
					break;

				case ExecutionConditionType.Value:
					ExpressionRadio.IsChecked = (true);
					break;

				case ExecutionConditionType.ExecutionConditionIfTableEmptyOrStringConditionEvaluatesToTrue:
					ElseRadio.IsChecked = (true);
					break;
			}
		}

		/// <summary>
		/// Executes the value.
		/// </summary>
		/// <returns></returns>
		private string ExecuteConditionValue()
		{
			return ExpressionEditor.Expression;
		}

		/// <summary>
		/// Sets the value of the execute condition.
		/// </summary>
		/// <param name="value">The value.</param>
		private void SetExecuteConditionValue(string value)
		{
			ExpressionEditor.Expression = value;
		}

		/// <summary>
		/// Gets whether the action runs when the table is empty.
		/// </summary>
		/// <returns></returns>
		private bool ExecuteIfTableIsEmpty()
		{
			// Index 0 means run when the table is empty and any other index means don't; the
			// setter writes 0 or 1 to match.
			return EmptyTableComboBox.SelectedIndex == 0;
		}

		/// <summary>
		/// Sets whether the action runs when the table is empty.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		private void SetExecuteIfTableIsEmpty(bool value)
		{
			EmptyTableComboBox.SelectedIndex = value ? 0 : 1;
		}
	}
}
