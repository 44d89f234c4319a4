using System;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class MultipleChoiceParameterEditor : ParameterEditorBase, System.Windows.Markup.IComponentConnector
	{
		private ChoiceSettings settings;

		internal ParameterValueListEditor valueListEditor;

		private bool contentLoaded;

		public MultipleChoiceParameterEditor()
		{
			InitializeComponent();
		}

		public override void ReloadSelection()
		{
			SetValues(GetMultipleChoiceParameter().Values.Clone());
			SetSelectedItems(MultipleChoiceParameter.GetSelectedItemsFromValue(GetMultipleChoiceParameter().Value, GetMultipleChoiceParameter().Separator, GetValues()));
		}

		public override void TrimEntries()
		{
			valueListEditor.TrimEntries();
		}

		public override bool ShowSelectionDialog(Action onValidated = null)
		{
			return valueListEditor.Validate(onValidated, settings.IsValueRequired(), settings.Separator, settings.GetNumericValuesTreatment() == NumericValuesTreatmentOption.DisplayAboveMessageBox);
		}

		public override void SaveSelection()
		{
			GetMultipleChoiceParameter().Values = GetValues();
			GetMultipleChoiceParameter().Value = Value;
		}

		public override bool IsModified(ParameterBase parameter)
		{
			if (base.IsModified(parameter))
			{
				return true;
			}
			if (parameter is MultipleChoiceParameter other && !GetValues().SequenceEqual(other.Values, new ParameterValueListItemComparer()))
			{
				return true;
			}
			return false;
		}

		public override string Value
		{
			get
			{
				List<ParameterValueListItem> items = GetSelectedItems();
				if (CollectionUtil.IsListNullOrEmpty(items))
				{
					return string.Empty;
				}
				return MultipleChoiceParameter.GetValueFromSelectedItems(items, settings.Separator);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override string GetDisplayName()
		{
			return Localize(StringTable.GetString(1647299783));
		}

		public override void SetEditorContext(EditorContext context)
		{
			settings = context as ChoiceSettings;
		}

		private MultipleChoiceParameter GetMultipleChoiceParameter()
		{
			return GetParameter() as MultipleChoiceParameter;
		}

		private ParameterValueList GetValues()
		{
			return valueListEditor.GetItems();
		}

		private void SetValues(ParameterValueList values)
		{
			valueListEditor.SetItems(values);
		}

		private List<ParameterValueListItem> GetSelectedItems()
		{
			return valueListEditor.GetSelectedItems();
		}

		private void SetSelectedItems(List<ParameterValueListItem> items)
		{
			valueListEditor.SetSelectedItems(items);
		}

		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(StringTable.GetString(1647172898), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		internal System.Delegate CreateHandler(Type delegateType, string handler)
		{
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				valueListEditor = (ParameterValueListEditor)target;
			}
			else
			{
				contentLoaded = true;
			}
		}
	}
}
