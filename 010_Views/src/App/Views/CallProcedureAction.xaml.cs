/*
 * Lets the user edit the parameters of a procedure call. New entries are dynamic when values are
 * shown and static otherwise. RefreshParameters rebuilds the list from the non-calculated
 * Parameters. It reuses any value already in ParameterValues with the same name, and otherwise
 * prefills from a matching input field. It then stores the list, notifies the action editor and
 * updates the buttons.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace App.Views
{
	internal sealed class CallParametersEditor : ParameterEditorBase
	{
		protected override CallParameterBase AddNewParameter()
		{
			// The new parameter is added to the current collection and then returned to the base
			// class.
			var parameter = new CallParameter(ShowValues ? TypifiedTextType.Dynamic : TypifiedTextType.Static);
			GetParameters().Add(parameter);
			return parameter;
		}

		protected override void RemoveParameter(CallParameterBase parameter)
		{
			// The cast throws InvalidCastException if the parameter is not a CallParameter.
			GetParameters().Remove((CallParameter)parameter);
		}

		protected override bool CanAddParameter()
		{
			return ItemSelectionDialog<CallParameter>.fob(GetParameters(), StringLookup.beh(-1811195958), null,
				Localizer.Localize<ParameterEditorBase>(StringLookup.beh(-1811195914)), null, null, Window.GetWindow(this));
		}

		protected override void RefreshState()
		{
			// One hint is used when values or the first input are shown, and another otherwise.
			HintText.Text = ShowValues || ShowFirstInput
				? Localizer.Localize(StringLookup.beh(-1811196075))
				: Localizer.Localize(StringLookup.beh(-1811196129));
		}

		protected override string GetEmptyNameMessage() => StringLookup.beh(-1811197818);

		public void RefreshParameters()
		{
			var parameters = new CallParameterCollection(ShowValues);

			if (Parameters != null)
			{
				HashSet<string> hash = null;
				// The set stays null unless values are shown and the first input is calculated, so
				// no field matching happens in other cases.
				if (ShowValues && Action.IsFirstInputCalculated)
				{
					hash = new HashSet<string>(Action.FirstInput.Dataset.FieldNames);
				}

				foreach (var element in Parameters.ExceptCalculated())
				{
					var param = new TypifiedText(ShowValues ? TypifiedTextType.Dynamic : TypifiedTextType.Static);

					// SingleOrDefault returns null when no entry has this name and throws when
					// more than one does.
					var nameAndValue = ParameterValues.Where(x => x.Item1.Name == element.Name).SingleOrDefault();

					if (nameAndValue != null)
						param = nameAndValue.Item2;
					else
					{
						if (ShowValues)
						{
							string value = String.Empty;

							// For a parameter "CustomerId" with an input field "CustomerId", the
							// value becomes "CustomerId"; otherwise it stays empty. The match is
							// case-sensitive.
							if (hash != null && hash.Contains(element.Name))
							{
								// automatically chose column based on name
								value = element.Name;
							}

							param.Value = value;
						}
					}

					parameters.Add(new CallParameter(element.Name, param));
				}
			}

			// This runs even when Parameters is null, which leaves an empty collection.
			SetParameters(parameters);

			GetActionEditor()?.addt();

			UpdateButtons();
		}

		/// <summary>
		/// Returns null if the items are not a CallParameterCollection.
		/// </summary>
		public CallParameterCollection GetParameters() => GetParameterItems() as CallParameterCollection;

		public void SetParameters(CallParameterCollection parameters) => SetParameterItems(parameters);
	}
}
