/*
 * A combo box that lists parameter names, followed by a final entry that opens the parameter
 * editor instead of staying selected. When that entry is picked, the selection goes back to the
 * previous index and the dialog runs. A newly created parameter is then loaded and selected.
 */
using Morph.CSContracts.Parameters;
using System.Collections.Generic;
using Cont = System.Windows.Controls;

namespace Views
{
	internal sealed class ListSelector : Morph.Controls.MissableComboBox
	{
		/// <summary>
		/// Set while the selection is being reverted, so the revert does not reach base selection
		/// handling or listeners.
		/// </summary>
		private bool isInternalChangeUnderway = false;
		private ParameterType parameterType;
		private string fileNameIfFileTyped = string.Empty;
		/// <summary>
		/// Stays at -1 until a real item is chosen, so picking the editor entry first leaves
		/// nothing selected.
		/// </summary>
		private int oldIndex = -1;

		public ListSelector()
		{
		}

		public string HeaderTextIfListIsEmpty { get; set; } = StringTable.GetString(-891080796);

		public ParameterType GetParameterType() { return parameterType; }

		public void SetParameterType(ParameterType fieldType) { this.parameterType = fieldType; }

		public string GetFileNameIfFileTyped() { return fileNameIfFileTyped; }

		public void SetFileNameIfFileTyped(string name) { this.fileNameIfFileTyped = name; }

		public void SelectFirstOrNewParamOrNone(IEnumerable<string> names, string selected)
		{
			Clear();
			foreach (var item in base.GetItemList(names, selected))
				this.Items.Add(item);
			this.Items.Add(new Morph.Controls.MissableListItem<string>(StringTable.GetString(-891149710)));
			SelectedValue = selected;
		}

		protected override void OnSelectionChanged(Cont.SelectionChangedEventArgs e)
		{
			if (this.SelectedIndex >= 0 && this.SelectedIndex == this.Items.Count - 1) // New... item is always last
			{
				isInternalChangeUnderway = true;
				this.SelectedIndex = oldIndex;
				isInternalChangeUnderway = false;

				// A null result means no parameter was created, and the list stays as it was.
				Parameter result = ParameterEditorDialog.EditParameter(HeaderTextIfListIsEmpty, GetParameterType(), GetFileNameIfFileTyped());
				if (result != null)
					SelectFirstOrNewParamOrNone(AppContext.GetProject().Parameters.Names, result.Name);
			}
			else
			{
				oldIndex = this.SelectedIndex;
				if (!isInternalChangeUnderway)
				{
					base.OnSelectionChanged(e);
				}
			}
		}
	}
}
