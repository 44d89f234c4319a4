/*
 * Hosts a parameter editor: a grid lists a parameter collection, a value panel edits the active
 * parameter, and menus add, delete, reorder, copy and paste parameters. InitializeParameters must
 * run first, because it stores the collection and module that the other methods read and wires the
 * grid callbacks. Changes to the list go through UpdateParameters, which hands the collection to
 * the module, re-evaluates it and refreshes the grid bindings. Pending value-panel edits are
 * committed through EnsureValuesCommitted before adding, deleting or reordering, and a failed
 * commit aborts the action. Clipboard transfer uses the MorphParameters format, which carries an
 * XML document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Parameters;

namespace App.Views
{
	internal sealed partial class ParameterEditorControl
	{
		/// <summary>
		/// Set by InitializeParameters; RefreshView skips its work while this is null, but other
		/// members such as UpdateControls read it directly.
		/// </summary>
		private ParameterCollection _parameters;
		private Module _module;

		public ParameterEditorControl()
		{
			InitializeComponent();
		}

		//----------------------------------------------------------------------------
		// Public Part
		//----------------------------------------------------------------------------

		#region [.Public part.]

		public void InitializeParameters(ParameterCollection parameters, Module module)
		{
			// An exception during setup goes to the application handler rather than propagating to
			// the caller.
			try
			{
				_parameters = parameters;
				_module = module;

				// The same list of parameter types is added to both the toolbar drop-down and the
				// add menu.
				FillMenus(ToolbarAddMenu.Menu.Items);
				FillMenus(AddItemsMenu.Items);
				FillColumns();

				ValuePanel.Initialize(_parameters);
				RefreshView();
			}
			catch (Exception exc) { AppServices.HandleException(exc, null); }
		}

		#endregion

		//----------------------------------------------------------------------------
		// Private Part
		//----------------------------------------------------------------------------

		#region [.MainGrid.]

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps 350 pixels beyond the value column: a new width of 1000 with a 400-wide value
			// column gives a maximum of 250, and a width of 700 gives -50, clamped to 0. A list
			// column already wider than the limit is shrunk immediately.
			double maxWidth = Math.Max(0d, e.NewSize.Width - ValueColumn.ActualWidth - 350d);
			ListColumn.MaxWidth = maxWidth;
			if (ListColumn.ActualWidth > maxWidth)
				ListColumn.Width = new GridLength(maxWidth);
		}

		private void OnParametersControl_Editing(object sender, EventArgs e)
		{
			RefreshView();
		}

		#endregion

		#region [.Menu handlers.]

		private void _menu_Opened(object sender, RoutedEventArgs e)
		{
			UpdateControls();
		}

		private void _parametersMenu_Opened(object sender, RoutedEventArgs e)
		{
			UpdateControls();
		}

		private void OnNewParameterHandler(object sender, RoutedEventArgs e)
		{
			// The Tag holds the parameter Type that AddMenuItem stored when it built the item.
			Type parameterType = (Type)((MenuItem)sender).Tag;
			NewParam(parameterType);
		}

		void OnExportParametersHandler(object sender, RoutedEventArgs e)
		{
			CopyParametersToClipboard();
		}

		void OnCopyNameHandler(object sender, RoutedEventArgs e)
		{
			CopyParameterName();
		}

		void OnCopyValueHandler(object sender, RoutedEventArgs e)
		{
			CopyParameterValue();
		}

		void OnPasteParametersHandler(object sender, RoutedEventArgs e)
		{
			PasteParametersFromClipboard();
		}

		void OnDeleteParametersHandler(object sender, RoutedEventArgs e)
		{
			DeleteParameters();
		}

		void OnReorderParametersHandler(object sender, RoutedEventArgs e)
		{
			// If the pending value edits cannot be committed, the order dialog is not shown.
			if (!EnsureValuesCommitted())
				return;

			if (DialogService3<ParameterBase>.ShowOrderDialog(_parameters, "Name", null, Localize("Reorder Parameters"), ParameterComboBoxItem.GetParameterImage, OnParameterGridTextGetter, Window.GetWindow(this)))
				RefreshView();
		}

		#endregion

		#region [.Functions.]

		public void RefreshView()
		{
			if (_parameters != null)
			{
				// Reassigning the source and clearing the active item leaves no parameter active,
				// so UpdateControls shows the empty-state text.
				ParameterList.ItemsSource = _parameters;
				ParameterList.ActiveItem = null;
				ParameterList.Refresh();
				UpdateControls();
			}
		}

		void UpdateControls()
		{
			// The empty-state message depends on the selection: none selected gives "not found",
			// several give "select a parameter"; with exactly one selected the text is kept as it
			// was.
			if (CollectionUtil.IsListNullOrEmpty(ListSelectedParameters()))
				EmptyStateText.Text = Localize("Parameters not found..");
			else if (ListSelectedParameters().Count > 1)
				EmptyStateText.Text = Localize("Select a parameter to edit..");

			WpfUtil.SetVisibility(GetSelectedParameter() == null, EmptyStateText);
			WpfUtil.SetVisibility(GetSelectedParameter() != null, ValuePanel);
			WpfUtil.EnableControls(ParameterList.CanAdd(), ActionsPanel);
			WpfUtil.EnableControls(CanExportParameters(), ContextAddMenu);
			WpfUtil.EnableControls(CanCopyName(), CopyNameMenuItem, CopyNameContextMenuItem);
			WpfUtil.EnableControls(CanCopyValue(), CopyValueMenuItem, CopyValueContextMenuItem);
			WpfUtil.EnableControls(CanPaste(), MoveDownButton, PasteMenuItem);
			WpfUtil.EnableControls(_parameters.Count > 1, MoveUpButton, ReplaceMenuItem);
		}

		private void NewParam(Type type)
		{
			try
			{
				// A commit is needed only when the panel has a parameter open, and a failed commit
				// cancels the add.
				if (ValuePanel.ActiveParameter != null && EnsureValuesCommitted() == false)
					return;

				// Create a new instance of Parameter and unique Name
				ParameterBase parameter = ParameterBase.Create(type);
				// UniqueNameGenerator returns a name absent from the current names, so the default
				// name of an existing parameter is never reused.
				parameter.Name = UniqueNameGenerator.GetUniqueName(parameter.NewParameterName, _parameters.Names, false);

				// Add parameter
				_parameters.Add(parameter);

				ParameterList.ActivateAndShowScrolling = false;
				ParameterList.ActiveItem = parameter;
				ParameterList.Rebind();

				UpdateParameters();
			}
			catch (Exception exc)
			{
				AppServices.HandleException(exc, null);
			}
		}

		private void DeleteParameters()
		{
			try
			{
				List<ParameterBase> parameters = ListSelectedParameters();

				// The prompt names the parameter when a single one is selected and otherwise shows
				// the count.
				if (Dialogs.Confirm(parameters.Count == 1
					? string.Format(Localize("'{0}' Delete this parameter?"), GetSelectedParameter().Name)
					: string.Format(Localize("{0} parameters selected. Delete selected parameters?"), parameters.Count), Window.GetWindow(this)))
				{
					// CanDelete is detached during the batch so each DeleteItem skips the commit
					// check per row. It is attached again once the sequence ends.
					ParameterList.CanDelete = null;

					try
					{
						foreach (ParameterBase par in parameters)
							ParameterList.DeleteItem(par, false);

						// Re-evaluation and active-item handling run once after the whole batch,
						// not once per deleted row.
						UpdateParameters();
						OnParameterGridActiveItemChanged();
					}
					finally
					{
						ParameterList.CanDelete = OnParameterGridCanDelete;
					}
				}
			}
			catch (Exception exc)
			{
				AppServices.HandleException(exc, null);
			}
		}

		public ParameterBase GetSelectedParameter()
		{
			// Returns null both when no item is active and when IsItemActive rejects the active
			// row.
			if (ParameterList.ActiveItem == null || !ParameterList.IsItemActive(false))
				return null;

			return (ParameterBase)ParameterList.ActiveItem;
		}

		public void SelectParameter(ParameterBase parameter)
		{
			// Try to select parameter
			ParameterList.ActiveItem = parameter;

			// Update UI when parameter changes
			UpdateControls();
		}

		public List<ParameterBase> ListSelectedParameters()
		{
			return ParameterList.SelectedItems.Cast<ParameterBase>().ToList();
		}

		private bool IsParametersChanged()
		{
			// SequenceEqual compares element by element with ParameterComparer, so a reordered
			// collection also counts as changed.
			return !_parameters.SequenceEqual(AppServices.GetActiveProject().Parameters, new ParameterComparer(false));
		}

		private void UpdateParameters()
		{
			// The module receives the edited collection before evaluation, so EvaluateInModule
			// works on the current parameters.
			_module.Parameters = _parameters;
			Morph.Engine.Parameters.EvaluateInModule(_module);
			ParameterList.UpdateBindings();
		}

		/// <summary>
		/// Returns true when no parameter is open in the panel or when its changes commit, and
		/// re-evaluates the module after a commit. On false, callers abort their action.
		/// </summary>
		public bool EnsureValuesCommitted()
		{
			if (ValuePanel.ActiveParameter == null)
				return true;

			if (ValuePanel.CommitChanges())
			{
				UpdateParameters();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true to apply (after committing any panel edit), false on cancel or a failed
		/// commit, and null when nothing changed or the user declines to apply.
		/// </summary>
		public bool? ConfirmDiscardChanges()
		{
			bool okResult = true;
			bool parameterChanged = ValuePanel.IsDataChanged();

			if (parameterChanged || IsParametersChanged())
			{
				var res = Dialogs.AskYesNoCancel(Localize("Parameters has changed. Apply parameters?"), this);
				if (!res.HasValue)
					return false;

				if (res.Value == okResult)
				{
					if (parameterChanged && !EnsureValuesCommitted())
						return false;

					return true;
				}
			}

			return null;
		}

		public string GetColumnWidthText()
		{
			return ConfigurationUtil.GridLengthToString(ListColumn.Width);
		}

		public void SetColumnWidthFromText(string gridLengthString)
		{
			ConfigurationUtil.SetGridLengthFromString(gridLengthString, w => ListColumn.Width = w);
		}

		void FillMenus(ItemCollection items)
		{
			AddMenuItem(items, Localize("Text Parameter"), typeof(TextParameter));
			AddMenuItem(items, Localize("File Path Parameter"), typeof(FilePathParameter));
			AddMenuItem(items, Localize("Folder Path Parameter"), typeof(FolderPathParameter));
			AddMenuItem(items, Localize("Date Parameter"), typeof(DateParameter));
			AddMenuItem(items, Localize("Boolean Parameter"), typeof(CheckBoxParameter));
			AddMenuItem(items, Localize("Fixed List Parameter"), typeof(FixedListParameter));
			AddMenuItem(items, Localize("Multiple Choice Parameter"), typeof(MultipleChoiceParameter));

			items.Add(new Separator());

			AddMenuItem(items, Localize("Calculated Parameter"), typeof(CalculatedParameter));
		}

		void AddMenuItem(ItemCollection items, string header, Type parameterType)
		{
			var mi = ControlFactory.CreateMenuItem(header, ParameterComboBoxItem.GetParameterImage(parameterType), null, parameterType, OnNewParameterHandler);
			mi.Template = (ControlTemplate)FindResource("NewParameterMenuItemTemplate");
			items.Add(mi);
		}

		void FillColumns()
		{
			ParameterList.ItemCaption = Localize("Parameters");
			ParameterList.Columns.Add(new ParameterColumn(Localize("Name"), "Name", 150));
			ParameterList.Columns.Add(new ParameterColumn(Localize("Value"), "Value", 200) { DefaultForeground = Brushes.Gray });

			// Attached with += here, whereas DeleteParameters reattaches it with plain assignment
			// after its batch.
			ParameterList.CanDelete += OnParameterGridCanDelete;
			ParameterList.ActiveItemChanged += OnParameterGridActiveItemChanged;
			ParameterList.ImageSourcesGetter = OnParameterGridImageSourcesGetter;
			ParameterList.TextGetter = OnParameterGridTextGetter;
		}

		private void OnParameterGridKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				DeleteParameters();
				e.Handled = true;
			}
		}

		private ImageSource[] OnParameterGridImageSourcesGetter(int rowIndex)
		{
			// The row index maps directly into _parameters, so the grid rows must stay in
			// collection order.
			return new[] { ParameterComboBoxItem.GetParameterImage(_parameters[rowIndex]) };
		}

		private string OnParameterGridTextGetter(int rowIndex, int columnIndex)
		{
			return OnParameterGridTextGetter(_parameters[rowIndex]);
		}

		private string OnParameterGridTextGetter(ParameterBase parameter)
		{
			return parameter.Description;
		}

		/// <summary>
		/// A single delete through the grid goes ahead only if the pending value edits commit.
		/// </summary>
		private bool OnParameterGridCanDelete(int rowIndex)
		{
			return EnsureValuesCommitted();
		}

		private void OnParameterGridActiveItemChanged()
		{
			// The panel is pointed at the new selection and re-initialized with the full
			// collection before the controls are updated.
			ValuePanel.ActiveParameter = GetSelectedParameter();
			ValuePanel.Initialize(_parameters);
			UpdateControls();
		}

		private bool CanExportParameters()
		{
			return ParameterList.CanAdd();
		}

		private bool CanCopyName()
		{
			// Copying requires exactly one selected item that is also the valid active parameter.
			return ParameterList.CanAdd() && ParameterList.SelectedItems.Count == 1 && GetSelectedParameter() != null;
		}

		private bool CanCopyValue()
		{
			if (!CanCopyName())
				return false;

			var calcParameter = GetSelectedParameter() as CalculatedParameter;

			if (calcParameter != null)
				return OptionExt.IsSome(((ParameterBase)calcParameter).Result) && !((ParameterBase)calcParameter).Result.Value.IsNothing;

			return !String.IsNullOrEmpty(GetSelectedParameter().Value);
		}

		private bool CanPaste()
		{
			return Clipboard.ContainsData("MorphParameters");
		}

		#region [.Export/Import/Paste.]

		public void CopyParametersToClipboard()
		{
			if (!CanExportParameters())
				return;

			try
			{
				XDocument document = new XDocument();
				document.Add(new XElement(Localize("Parameters")));

				foreach (ParameterBase par in ListSelectedParameters())
					document.Root.Add(par.Save(par.GetType().Name));

				string data = document.ToString();
				ControlHelpers.SetClipboardData("MorphParameters", data, null);
				UpdateControls();
			}
			catch (Exception exc)
			{
				DialogService2.LogException(exc, null);
				Dialogs.ShowError(string.Format(Localize("Exception in export!\r\n{0}"), exc.Message), Window.GetWindow(this));
			}
		}

		public void CopyParameterName()
		{
			if (!CanCopyName())
				return;

			TextCopier.Copy(GetSelectedParameter().Name);
			UpdateControls();
		}

		public void CopyParameterValue()
		{
			if (!CanCopyValue())
				return;

			var calcParameter = GetSelectedParameter() as CalculatedParameter;
			TextCopier.Copy(calcParameter != null ? ((ParameterBase)calcParameter).Result.Value.ToString() : GetSelectedParameter().Value);
			UpdateControls();
		}

		public void PasteParametersFromClipboard()
		{
			try
			{
				if (!CanPaste())
					return;

				Mouse.OverrideCursor = Cursors.Wait;

				// The names are copied into a local list that grows with each pasted parameter, so
				// two pasted parameters sharing a name also end up distinct.
				var existedNames = _parameters.Names.ToList();
				ParameterList.ActivateAndShowScrolling = false;

				XDocument document = XDocument.Parse(Clipboard.GetData("MorphParameters").ToString());
				ParameterList.SelectedItems.Clear();

				foreach (var e in document.Root.Elements())
				{
					var parameter = ParameterBase.Create(e.Name.ToString());

					// Elements whose name maps to no parameter type are skipped.
					if (parameter == null)
						continue;

					parameter.Read(e);
					parameter.Name = UniqueNameGenerator.GetUniqueName(parameter.Name, existedNames, false);
					_parameters.Add(parameter);
					existedNames.Add(parameter.Name);
					ParameterList.SelectedItems.Add(parameter);
				}

				UpdateParameters();
				// The wait cursor is reset on both the success path and the error path.
				Mouse.OverrideCursor = null;
			}
			catch (Exception exc)
			{
				Mouse.OverrideCursor = null;
				DialogService2.LogException(exc, null);
				Dialogs.ShowError(string.Format(Localize("Exception in paste!\r\n{0}"), exc.Message), Window.GetWindow(this));
			}
			finally
			{
				// Runs even after an error, activating and scrolling to the first parameter that
				// was pasted before the failure.
				if (ParameterList.SelectedItems.Cast<object>().Any())
				{
					ParameterList.ActiveItem = ParameterList.SelectedItems.Cast<object>().First();
					ParameterList.ScrollTo(ParameterList.ActiveItem, false);
				}
			}
		}

		#endregion

		public void RestoreLayout()
		{
			SetColumnWidthFromText(AppServices.GetUserSettings().ParametersDialogConfiguration.PropertyGridWidth);
			// SaveLayout writes back the same two ParametersDialogConfiguration entries that are
			// read here.
			LayoutPersistence.Restore(ParameterList, AppServices.GetUserSettings().ParametersDialogConfiguration.GridLayout);
		}

		public void SaveLayout()
		{
			AppServices.GetUserSettings().ParametersDialogConfiguration.PropertyGridWidth = GetColumnWidthText();
			LayoutPersistence.Save(ParameterList, AppServices.GetUserSettings().ParametersDialogConfiguration.GridLayout);
		}

		protected string Localize(string text)
		{
			// A null translation becomes an empty string, so callers always get a non-null text.
			return Localizer.Localize(this, text) ?? string.Empty;
		}

		#endregion
	}
}
