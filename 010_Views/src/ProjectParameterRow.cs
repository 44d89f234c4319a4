/// <summary>
/// Edits the project path of a computed result in a row made of a path box, a parameters button and
/// a label that counts the catalog item's parameters. Each edit of the path updates the button and
/// label and reports the trimmed text as the row title. Initialize copies the stored ProjectPath
/// into the box, Reset copies the box back, and TryRun only validates the path. While no
/// ProjectPath is stored, leaving or completing the path box loads the project's parameter names
/// from the selected server space into the catalog item.
/// </summary>
internal sealed class ProjectParameterRow : CatalogItemViewBase
{
	private readonly Views.ActionTextBox _pathTextBox;

	private readonly System.Windows.Controls.Button _parametersButton;

	private readonly System.Windows.Controls.TextBlock _parametersLabel;

	public ProjectParameterRow(Morph.CSContracts.Catalog.CatalogItem item, Morph.CSContracts.Catalog.Results.ComputedResultBase result) : base(item, result)
	{
		var grid = new System.Windows.Controls.Grid();
		// Three columns (a fixed 90 pixels, sized to content, and the rest) over two rows sized to
		// content.
		Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(grid, new System.Windows.GridLength[]
		{
			new System.Windows.GridLength(90.0, System.Windows.GridUnitType.Pixel),
			System.Windows.GridLength.Auto,
			new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
		});
		Morph.Wpf.Common.Utils.WpfUtil.AddGridRows(grid, new System.Windows.GridLength[]
		{
			System.Windows.GridLength.Auto,
			System.Windows.GridLength.Auto
		});

		var captionBlock = ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548545015), null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null, null);
		Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(captionBlock, grid, 0, 0, 1, 1);

		_pathTextBox = ControlFactory.CreateActionTextBox(null, null, 24.0, new System.Windows.Thickness(10.0, 5.0, 0.0, 5.0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, PathTextBox_TextChanged, false);
		_pathTextBox.LostFocus += PathTextBox_LostFocus;
		_pathTextBox.AddCompletedHandler(new System.EventHandler(PathTextBox_Completed));
		_pathTextBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548551587), PickFileAsync);
		Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(_pathTextBox, grid, 1, 0, 2, 1);

		_parametersButton = ControlFactory.CreateTextButton(ResourceStrings.ResolveString(548551497), null, 24.0, new System.Windows.Thickness(10.0, 5.0, 0.0, 5.0), new System.Windows.Thickness(10.0, 0.0, 10.0, 0.0), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, ParametersButton_Click);
		Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(_parametersButton, grid, 1, 1, 1, 1);

		_parametersLabel = ControlFactory.CreateTextLabel(string.Empty, new System.Windows.Thickness(10.0, 5.0, 5.0, 5.0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null);
		Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(_parametersLabel, grid, 2, 1, 1, 1);

		base.Content = grid;
	}

	public Morph.CSContracts.Catalog.Results.ComputedResultBase GetItem()
	{
		return (Morph.CSContracts.Catalog.Results.ComputedResultBase)GetResult();
	}

	public override void Initialize()
	{
		SetTitle(GetItem().ProjectPath);
		ShowParameterCount();
		UpdateControls();
	}

	public override void Reset()
	{
		GetItem().ProjectPath = GetTitle();
	}

	/// <summary>
	/// Only the path box is validated; onInvalid is handed on to that validation.
	/// </summary>
	public override bool TryRun(System.Action onInvalid = null)
	{
		if (!_pathTextBox.ValidateInput(ResourceStrings.ResolveString(548545015), false, onInvalid, false))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Trimmed, so a path made only of spaces counts as empty in UpdateControls and
	/// LoadParametersAsync.
	/// </summary>
	public override string GetTitle()
	{
		return _pathTextBox.Text.Trim();
	}

	public override void SetTitle(string title)
	{
		_pathTextBox.Text = title;
	}

	/// <summary>
	/// The button needs a non-empty path, and the label also needs HasParameters. For example, a
	/// path whose item has no parameters leaves the button enabled and the label hidden.
	/// </summary>
	private void UpdateControls()
	{
		bool hasPath = !string.IsNullOrEmpty(GetTitle());
		Morph.Wpf.Common.Utils.WpfUtil.EnableControls(hasPath, new System.Windows.UIElement[] { _parametersButton });
		Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(hasPath && GetCatalogItem().HasParameters, new System.Windows.UIElement[] { _parametersLabel });
	}

	private async System.Threading.Tasks.Task<string> PickFileAsync(string path)
	{
		return await FileBrowserHelper2.PickFilteredFileAsync(path, _pathTextBox);
	}

	/// <summary>
	/// The text is a resource prefix plus the quantity string for ParameterNames.Count. Without a
	/// catalog item or parameters, the label is emptied.
	/// </summary>
	private void ShowParameterCount()
	{
		var catalogItem = GetCatalogItem();
		if (catalogItem != null && catalogItem.HasParameters)
		{
			_parametersLabel.Text = ResourceStrings.ResolveString(548551534) + Morph.CSContracts.Util.ContractsUtil.QuantityString(catalogItem.ParameterNames.Count, ResourceStrings.ResolveString(548551449));
			return;
		}
		_parametersLabel.Text = string.Empty;
	}

	private void PathTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
	{
		UpdateControls();
		OnTitleChanged(GetTitle());
	}

	/// <summary>
	/// Parameters are fetched only while the stored ProjectPath is empty; PathTextBox_Completed
	/// follows the same rule.
	/// </summary>
	private async void PathTextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
	{
		if (string.IsNullOrEmpty(GetItem().ProjectPath))
		{
			await LoadParametersAsync(GetTitle());
		}
	}

	private async void PathTextBox_Completed(object sender, System.EventArgs e)
	{
		if (string.IsNullOrEmpty(GetItem().ProjectPath))
		{
			await LoadParametersAsync(GetTitle());
		}
	}

	private void ParametersButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		ShowParameters(GetCatalogItem(), GetTitle());
	}

	/// <summary>
	/// The label and controls are refreshed only when the dialog returns true.
	/// </summary>
	protected void ShowParameters(Morph.CSContracts.Catalog.CatalogItem item, string projectPath)
	{
		if (ParameterNamesDialog.Show(item, projectPath, System.Windows.Window.GetWindow(this)))
		{
			ShowParameterCount();
			UpdateControls();
		}
	}

	private async System.Threading.Tasks.Task LoadParametersAsync(string projectPath)
	{
		// Returns before showing any dialog or contacting the server when the box is empty.
		if (string.IsNullOrEmpty(GetTitle()))
		{
			return;
		}
		try
		{
			try
			{
				DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548551622), null, System.Windows.Window.GetWindow(this), 200);
				using (BusyCursorScope.Begin())
				{
					var connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), System.Threading.CancellationToken.None);
					var result = await connection.ApiClient.CatalogGetProjectParametersAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, projectPath, System.Threading.CancellationToken.None);
					// On success the result's names replace ParameterNames. An error result is
					// thrown so the catch below reports it, and a result that is neither leaves
					// the names unchanged.
					if (result.IsOk)
					{
						GetCatalogItem().ParameterNames = new Morph.CSContracts.StringCollection(System.Linq.Enumerable.Select(result.ResultValue, parameter => parameter.Name));
					}
					else if (result.IsError)
					{
						throw result.ErrorValue;
					}
				}
			}
			catch (System.Exception ex)
			{
				DialogLauncher.OnDialogClosed();
				// The message is a resource prefix plus the exception text, with the terminator
				// appended only when the text does not already end with it.
				string terminator = ResourceStrings.ResolveString(548617795);
				MessageDialogs.ShowError(ResourceStrings.ResolveString(548551650) + Morph.CSContracts.Util.StringUtil.AppendIfNotEndsWith(ex.Message, terminator, false), this);
			}
		}
		finally
		{
			// Runs after both success and failure, so the label and controls always show whatever
			// ParameterNames now holds.
			DialogLauncher.OnDialogClosed();
			ShowParameterCount();
			UpdateControls();
		}
	}
}
