/*
 * Lists a module's parameters as editors and lets the user edit a working copy of them, which is
 * handed over when the user applies. LoadModule keeps the module as the prototype and clones its
 * parameters into the working copy. It then sets the title and visibility for the selected mode
 * and rebuilds the editors. Each change in an editor re-evaluates the working parameters on a
 * clone of the module and refreshes the calculated editors. The reset and apply buttons are
 * enabled only while the working copy differs from the prototype's parameters. Apply, from the
 * button or the Return key, checks the editors and then passes the copy to
 * ModuleEvents.ApplyParameters. Reset and the module or change notifications all reload from the
 * prototype.
 */
namespace App
{
	internal sealed partial class ParameterEditor : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Holds the last non-null module passed to LoadModule. A null value never clears it, so
		/// reloads reuse it.
		/// </summary>
		private Morph.CSContracts.Module _modulePrototype;
		/// <summary>
		/// Holds the working clone that the editors edit. It is null when the prototype has no
		/// parameters.
		/// </summary>
		private Morph.CSContracts.Parameters.ParameterCollection _moduleParameters;

		public ParameterEditor()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The mode handler is removed before the saved mode is restored, so restoring it can't
		/// reach OnOverviewParametersModeChanged. The handler is then added once; removing it first
		/// also prevents a second subscription when Loaded fires again.
		/// </summary>
		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
			  return;
			ModuleEvents.AddModuleChanged(new System.EventHandler(OnPackageViewModel));
			ChangeNotifier.AddChanged(new System.EventHandler(OnPackageViewModel));
			this.modeSelector.OverviewParametersModeChanged -= new System.EventHandler(OnOverviewParametersModeChanged);
			SetOverviewParametersMode(AppServices.GetSettings().OverviewParametersMode);
			this.modeSelector.OverviewParametersModeChanged += new System.EventHandler(OnOverviewParametersModeChanged);
			LoadModule(this._modulePrototype);
		}

		private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Pairs with the subscriptions made in OnLoaded.
			ModuleEvents.RemoveModuleChanged(new System.EventHandler(OnPackageViewModel));
			ChangeNotifier.RemoveChanged(new System.EventHandler(OnPackageViewModel));
		}

		private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			UpdateScrollAreaHeight();
		}

		private void OnPackageViewModel(object sender, System.EventArgs kind)
		{
			LoadModule(this._modulePrototype);
		}

		/// <summary>
		/// Sizes the scroll area to its content's desired height plus 2, capped at what remains
		/// after the mode selector, header and footer, including their margins. For example, with
		/// an ActualHeight of 400 and those three taking 40, 30 and 50, 280 is available. A content
		/// height of 150 then gives 152, and a content height of 500 gives 280. The method does
		/// nothing until the control has a height, and a negative remainder is clamped to 0.
		/// </summary>
		private void UpdateScrollAreaHeight()
		{
			if (this.ActualHeight > 0.0)
			{
				System.Windows.FrameworkElement frameworkElement = (System.Windows.FrameworkElement)this.scrollArea.Content;
				// Refreshes the layout so that DesiredSize reflects editors that were just added.
				frameworkElement.UpdateLayout();
				double availableHeight = this.ActualHeight - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.modeSelector) - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.headerButton) - Morph.CSContracts.Util.WpfUtil.ActualHeightWithMargins(this.footerPanel);
				double desiredHeight = frameworkElement.DesiredSize.Height + 2.0;
				if (availableHeight < 0.0)
				{
					availableHeight = 0.0;
				}
				if (desiredHeight > availableHeight)
				{
					desiredHeight = availableHeight;
				}
				this.scrollArea.Height = desiredHeight;
			}
		}

		/// <summary>
		/// Detaches this control's handlers from the current editors and clears the panel. It then
		/// rebuilds one editor per working parameter, in collection order, keeping only the kinds
		/// the selected mode shows. Calculated editors receive all parameter names. Constant
		/// editors are created through CreateEditor with the collection minus the calculated
		/// parameters, and they also receive the package's file path.
		/// </summary>
		private void UnhookParameterComboBar()
		{
			ParameterEditorBase editor;
			foreach (ParameterEditorBase existingEditor in System.Linq.Enumerable.OfType<ParameterEditorBase>(this.editorPanel.Children))
			{
				// Detaching before the clear keeps removed editors from calling back into this
				// control.
				existingEditor.RemoveValueChanged(new System.EventHandler(OnComboParameterValueChanged));
				existingEditor.KeyDown -= new System.Windows.Input.KeyEventHandler(OnComboParameterKeyDown);
			}
			foreach (CalculatedParameterEditor existingCalculatedEditor in System.Linq.Enumerable.OfType<CalculatedParameterEditor>(this.editorPanel.Children))
			{
				existingCalculatedEditor.RemoveValueChanged(new System.EventHandler(OnCalculatedParameterValueChanged));
			}
			this.editorPanel.Children.Clear();
			// When there are no working parameters, the panel stays empty.
			if (this._moduleParameters == null)
			{
				return;
			}
			Morph.CSContracts.Parameters.ParameterCollection parametersExceptCalculated = this._moduleParameters.ExceptCalculated();
			foreach (Morph.CSContracts.Parameters.ParameterBase current in this._moduleParameters)
			{
				if (current.IsCalculated && ShowCalculatedParameters())
				{
					CalculatedParameterEditor calculatedEditor = new CalculatedParameterEditor();
					calculatedEditor.SetNames(this._moduleParameters.Names);
					calculatedEditor.Margin = new System.Windows.Thickness(10.0, 5.0, 10.0, 10.0);
					calculatedEditor.AddValueChanged(new System.EventHandler(OnCalculatedParameterValueChanged));
					this.editorPanel.Children.Add(calculatedEditor);
					calculatedEditor.SetParameter(current);
				}
				else if (!current.IsCalculated && ShowConstantParameters())
				{
					editor = CreateEditor(current, parametersExceptCalculated);
					Morph.CSContracts.PackageViewModel packageViewModel = null;
					editor.SetParameterFile(AppServices.GetPackageViewModel()?.FilePath);
					editor.Margin = new System.Windows.Thickness(10.0, 5.0, 10.0, 10.0);
					editor.KeyDown += new System.Windows.Input.KeyEventHandler(OnComboParameterKeyDown);
					editor.AddValueChanged(new System.EventHandler(OnComboParameterValueChanged));
					this.editorPanel.Children.Add(editor);
					editor.SetParameter(current);
				}
			}
		}

		/// <summary>
		/// Evaluates the parameters on a clone of the prototype module that carries the working
		/// collection itself, not a copy of it. Each calculated editor then re-reads its value. Any
		/// exception is reported through NoteError and is not rethrown, so editing can continue.
		/// </summary>
		private void ResetModuleParameters()
		{
			try
			{
				Morph.CSContracts.Module module = this._modulePrototype.Clone();
				module.Parameters = this._moduleParameters;
				Morph.Engine.Parameters.EvaluateInModule(module);
				foreach (CalculatedParameterEditor calculatedEditor in System.Linq.Enumerable.OfType<CalculatedParameterEditor>(this.editorPanel.Children))
				{
					calculatedEditor.RefreshValue();
				}
			}
			catch (System.Exception ex)
			{
				AppServices.NoteError(ex, null);
			}
		}

		private void UpdateButtonState()
		{
			SetButtonState(HasParameterChanges());
		}

		private void SetButtonState(bool state)
		{
			this.resetButton.IsEnabled = state;
			this.applyButton.IsEnabled = state;
		}

		/// <summary>
		/// A null module is ignored and the current one stays loaded. The three flags record
		/// whether the module has any parameters, any constant parameters and any calculated
		/// parameters.
		/// </summary>
		public void LoadModule(Morph.CSContracts.Module value)
		{
			if (value == null)
			{
				return;
			}
			this._modulePrototype = value;
			bool flag = System.Linq.Enumerable.Any<Morph.CSContracts.Parameters.ParameterBase>(this._modulePrototype.Parameters);
			bool flag2 = flag && this._modulePrototype.Parameters.HasConstant();
			bool flag3 = flag && this._modulePrototype.Parameters.HasCalculated();
			if (flag)
			{
				this._moduleParameters = this._modulePrototype.Parameters.Clone();
			}
			else
			{
				this._moduleParameters = null;
			}
			// The selected mode decides which flag applies. If that flag is set, the scroll area
			// and footer are shown; otherwise only the "no parameters" title is shown. A mode
			// outside these three cases leaves the title and visibility as they were.
			switch (GetOverviewParametersMode())
			{
			case ParameterScope.All:
				this.titleText.Text = "Package '" + this._modulePrototype.TypeName + "' has no parameters";
				Morph.CSContracts.Util.WpfUtil.SetVisibility(flag, new System.Windows.UIElement[]{
					this.scrollArea,
					this.footerPanel
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(!flag, new System.Windows.UIElement[]{
					this.titleText
				});
				break;
			case ParameterScope.Constant:
				this.titleText.Text = "Package '" + this._modulePrototype.TypeName + "' has no static parameters.";
				Morph.CSContracts.Util.WpfUtil.SetVisibility(flag2, new System.Windows.UIElement[]{
					this.scrollArea,
					this.footerPanel
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(!flag2, new System.Windows.UIElement[]{
					this.titleText
				});
				break;
			case ParameterScope.Calculated:
				this.titleText.Text = "Package '" + this._modulePrototype.TypeName + "' has no dates.";
				Morph.CSContracts.Util.WpfUtil.SetVisibility(flag3, new System.Windows.UIElement[]{
					this.scrollArea,
					this.footerPanel
				});
				Morph.CSContracts.Util.WpfUtil.SetVisibility(!flag3, new System.Windows.UIElement[]{
					this.titleText
				});
				break;
			}
			// The editors are rebuilt before the button state and height are updated, because both
			// depend on the new working copy and the new editors.
			UnhookParameterComboBar();
			UpdateButtonState();
			UpdateScrollAreaHeight();
		}

		/// <summary>
		/// Returns true when nothing is loaded. It returns false as soon as any ParameterEditorBase
		/// child reports an invalid edit. Otherwise it returns the result of ApplyParameters.
		/// </summary>
		public bool ValidateParameters()
		{
			if (this._modulePrototype == null || this._moduleParameters == null)
			{
				return true;
			}
			if (!this.AreEditorsValid())
			{
				return false;
			}
			return ModuleEvents.ApplyParameters(this._modulePrototype, this._moduleParameters);
		}

		private bool AreEditorsValid()
		{
			foreach (ParameterEditorBase editor in System.Linq.Enumerable.OfType<ParameterEditorBase>(this.editorPanel.Children))
			{
				if (!editor.IsEditValid(null))
				{
					return false;
				}
			}
			return true;
		}

		public void RefreshOnShow(bool value)
		{
			if (value)
			{
				LoadModule(this._modulePrototype);
			}
		}

		/// <summary>
		/// Compares the two collections element by element, in order, using
		/// ParameterComparer(false). A different count, or any pair that doesn't match, counts as a
		/// change.
		/// </summary>
		public bool HasParameterChanges()
		{
			return this._modulePrototype != null && this._moduleParameters != null && !System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.Parameters.ParameterBase>(this._moduleParameters, this._modulePrototype.Parameters, new Morph.CSContracts.Parameters.ParameterComparer(false));
		}

		private void OnComboParameterKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.ValidateParameters();
			}
		}

		private void OnComboParameterValueChanged(object sender, System.EventArgs e)
		{
			ResetModuleParameters();
			UpdateButtonState();
		}

		private void OnCalculatedParameterValueChanged(object sender, System.EventArgs e)
		{
			ResetModuleParameters();
			UpdateButtonState();
		}

		private void OnComplete(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ValidateParameters();
		}

		private void OnReset(object sender, System.Windows.RoutedEventArgs e)
		{
			RefreshOnShow(true);
		}

		/// <summary>
		/// Inside a ParameterDialog, ReadTable(true) runs first, and only an explicit false result
		/// stops the reload; true or null continue to ReadData. Outside a dialog, ReadData runs
		/// directly.
		/// </summary>
		private void OnReloadWith(object sender, System.Windows.RoutedEventArgs kind)
		{
			ParameterDialog parameterDialog = this.FindParameterDialog();
			if (parameterDialog != null)
			{
				System.Nullable<bool> result = parameterDialog.ReadTable(true);
				if (!result.GetValueOrDefault() && result.HasValue)
				{
					return;
				}
			}
			ModuleEvents.ReadData();
		}

		/// <summary>
		/// Stores the new mode and rebuilds the editors from the existing working copy without
		/// calling LoadModule. Edits that haven't been applied therefore survive a switch of mode.
		/// </summary>
		private void OnOverviewParametersModeChanged(object sender, System.EventArgs e)
		{
			AppServices.GetSettings().OverviewParametersMode = this.GetOverviewParametersMode();
			UnhookParameterComboBar();
			UpdateButtonState();
			UpdateScrollAreaHeight();
		}

		private ParameterDialog FindParameterDialog()
		{
			return Morph.CSContracts.Util.WpfUtil.FindParentByType<ParameterDialog>(this);
		}

		/// <summary>
		/// Relies on the selector's item order matching the numeric values of ParameterScope.
		/// </summary>
		private ParameterScope GetOverviewParametersMode()
		{
			return (ParameterScope)this.modeSelector.GetSelectedIndex();
		}

		private void SetOverviewParametersMode(ParameterScope value)
		{
			this.modeSelector.SetSelectedIndex((int)value);
		}

		/// <summary>
		/// Constant parameters are shown in both the All mode and the Constant mode.
		/// </summary>
		private bool ShowConstantParameters()
		{
			return Morph.CSContracts.Util.HelperUtil.IsOneOf(this.GetOverviewParametersMode(), new object[]{ ParameterScope.All, ParameterScope.Constant });
		}

		private bool ShowCalculatedParameters()
		{
			return Morph.CSContracts.Util.HelperUtil.IsOneOf(this.GetOverviewParametersMode(), new object[]{ ParameterScope.All, ParameterScope.Calculated });
		}

		/// <summary>
		/// Picks an editor through type checks in a fixed order, and the first match wins. Any
		/// other parameter type, including a null parameter, gets a TextParameterEditor. Every
		/// editor receives the collection, but it receives a name only when a parameter was given.
		/// </summary>
		public static ParameterEditorBase CreateEditor(Morph.CSContracts.Parameters.ParameterBase parameter, Morph.CSContracts.Parameters.ParameterCollection parameters)
		{
			Morph.CSContracts.Parameters.TextParameter textParameter = parameter as Morph.CSContracts.Parameters.TextParameter;
			Morph.CSContracts.Parameters.FilePathParameter filePathParameter = parameter as Morph.CSContracts.Parameters.FilePathParameter;
			Morph.CSContracts.Parameters.FolderPathParameter folderPathParameter = parameter as Morph.CSContracts.Parameters.FolderPathParameter;
			Morph.CSContracts.Parameters.DateParameter dateParameter = parameter as Morph.CSContracts.Parameters.DateParameter;
			Morph.CSContracts.Parameters.CheckBoxParameter checkBoxParameter = parameter as Morph.CSContracts.Parameters.CheckBoxParameter;
			ParameterEditorBase editor;
			if (textParameter != null)
			{
				editor = new TextParameterEditor();
			}
			else
			{
				if (filePathParameter != null)
				{
					editor = new FilePathParameterEditor();
				}
				else
				{
					if (folderPathParameter != null)
					{
						editor = new FolderPathParameterEditor();
					}
					else
					{
						if (dateParameter != null)
						{
							editor = new DateParameterEditor();
						}
						else
						{
							if (checkBoxParameter != null)
							{
								editor = new CheckBoxParameterEditor();
							}
							else
							{
								if (parameter is Morph.CSContracts.Parameters.FixedListParameter)
								{
									editor = new FixedListParameterEditor();
								}
								else
								{
									if (parameter is Morph.CSContracts.Parameters.MultipleChoiceParameter)
									{
										editor = new MultipleChoiceParameterEditor();
									}
									else
									{
										editor = new TextParameterEditor();
									}
								}
							}
						}
					}
				}
			}
			editor.SetParameters(parameters);
			if (parameter != null)
			{
				editor.SetParameterName(parameter.Name);
			}
			return editor;
		}
	}
}
