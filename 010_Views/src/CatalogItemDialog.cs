/*
 * Starts a catalog item command in a modal dialog and binds command parameters to values from a
 * dataset column, a single row's cells, the query's data-dictionary values or literal text.
 * OpenItemWindowAsync fetches the items, builds the dialog and fills its state through the private
 * setters before ShowDialog. AdvanceAsync decides whether parameters are needed, then loads them
 * from the target module or from the item and passes them through BuildParameters. After that it
 * either shows the parameter editors or goes straight to PrepareInputsAsync. StartComputationAsync
 * later uses the same stored item and command to start the server command and reports the result
 * to the onCompleted callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using ExtendedMorphSdk = Morph.DataDrivers.ExtendedMorphSdk;
using Morph.FSContracts;
using Views;

internal sealed class CatalogItemDialog : ComputationDialog
{
	/// <summary>
	/// Set by OpenItemWindowAsync to the item it fetched; StartComputationAsync takes Id and
	/// ResultType from here rather than from the item passed to the constructor.
	/// </summary>
	private CatalogItem catalogItem;

	private CatalogItemCommandBase command;

	private KeyValuePair<string, string>[] queryParameters;

	private IDataset dataset;

	private int? column;

	private int? row;

	/// <summary>
	/// Called once a server computation has been created, with the command and the new
	/// ComputationItem.
	/// </summary>
	private Action<CatalogItemCommandBase, ComputationItem> onCompleted;

	public CatalogItemDialog(CatalogItem item) : base(item, null)
    {
		SetCatalogItem(item);
	}

	public CatalogItem GetCatalogItem2() => catalogItem;

	private void SetCatalogItem2(CatalogItem value)
    {
		catalogItem = value;
	}

	public CatalogItemCommandBase GetCommand() => command;

	private void SetCommand(CatalogItemCommandBase? value)
    {
		command = value;
	}

	public KeyValuePair<string, string>[] GetQueryParameters() => queryParameters;

	private void SetQueryParameters(KeyValuePair<string, string>[] value)
    {
		queryParameters = value;
	}

	public IDataset GetDataset() => dataset;

	private void SetDataset(IDataset value)
    {
		dataset = value;
	}

	public int? Column
	{
		get => column;
		private set => column = value;
	}

	public int? Row
	{
		get => row;
		private set => row = value;
	}

	public Action<CatalogItemCommandBase, ComputationItem> GetOnCompleted() => onCompleted;

	public void SetOnCompleted(Action<CatalogItemCommandBase, ComputationItem> value)
    {
		onCompleted = value;
	}

	/// <summary>
	/// async void, so every failure must be caught here; the catch reports it in a dialog instead
	/// of letting it escape.
	/// </summary>
	protected override async void AdvanceAsync()
    {
		try
		{
			// flag means the user may need to see parameters. Example: the command has 2
			// parameters and targets module M, M is found with no parameters, and the item does
			// not accept an input dataset, so flag stays false and inputs are prepared with no
			// parameters.
			bool flag = false;
			CatalogItemModuleInfo? catalogItemModuleInfo = null;
			if (!CollectionUtil.IsListNullOrEmpty(GetCommand().Parameters))
			{
				if (GetCommand().Target.TargetType == CatalogItemCommandTargetType.Module)
				{
					// SingleOrDefault throws if two module infos share the target module name, so
					// module names are expected to be unique.
					catalogItemModuleInfo = GetCatalogItem().ModuleInfo.SingleOrDefault((CatalogItemModuleInfo b) => b.ModuleName == GetCommand().Target.ModuleName);
					if (catalogItemModuleInfo != null)
					{
						flag = !CollectionUtil.IsListNullOrEmpty(catalogItemModuleInfo.Parameters);
					}

					else
					{
						// An unknown target module ends the advance with an error instead of
						// running without parameters.
						ShowError(ResourceStrings.ResolveString(548652590) + GetCommand().Target.ModuleName + ResourceStrings.ResolveString(548652501));
						return;
					}
				}
				else
				{
					flag = GetCatalogItem().HasParameters;
				}
			}
			// An input dataset always forces the parameter path, even when there are no
			// parameters, so the dialog can collect the dataset.
			if (GetCatalogItem().AcceptsInputDataset)
			{
				flag = true;
			}
			if (!flag)
			{
				await PrepareInputsAsync(null, null);
				return;
			}
			SetViewState(ViewState.RetrievingParameters);
			ParameterBase[] parameters = Array.Empty<ParameterBase>();
			if (GetCommand().Target.TargetType == CatalogItemCommandTargetType.Module)
			{
				// With an empty Parameters list flag stays false unless AcceptsInputDataset, in
				// which case the module lookup was skipped and catalogItemModuleInfo is null, so
				// no module parameters are used.
				if (catalogItemModuleInfo != null)
				{
					parameters = catalogItemModuleInfo.Parameters.ToArray();
				}
			}
			else if (GetCatalogItem().HasParameters)
			{
				parameters = await LoadParametersAsync(GetCatalogItem());
				if (parameters == null)
				{
					return;
				}
			}
			string? errorMessage;
			string? message;
			// A null list means a binding failed; a non-empty message means values were bound with
			// warnings.
			List<ParameterBase> list = BuildParameters(parameters, GetQueryParameters(), GetCommand(), GetCatalogItem(), GetDataset(), Row, out errorMessage, out message);
			if (list == null)
			{
				if (!string.IsNullOrEmpty(errorMessage))
				{
					ShowError(errorMessage);
				}
				return;
			}
			if (!string.IsNullOrEmpty(message))
			{
				// Warnings are fatal only when the user will not see the editors; with
				// AlwaysPromptForParameters they are shown beside the editors instead.
				if (!GetCommand().AlwaysPromptForParameters)
				{
					ShowError(message);
					return;
				}
				parameterInput.ShowMessage(message);
			}
			parameterInput.Load(list, GetCatalogItem().Query, true);
			// Otherwise the bound values run without prompting, but only if every editor
			// validates; ShowParameters is the fallback handed to the validator.
			if (GetCommand().AlwaysPromptForParameters || GetCatalogItem().AcceptsInputDataset)
			{
				SetViewState(ViewState.Parameters);
			}
			else if (parameterInput.ValidateEditors(ShowParameters))
			{
				await PrepareInputsAsync(parameterInput.GetParameterValues(), parameterInput.GetParameters());
			}
		}
		catch (Exception ex)
		{
			MessageDialogs.ShowError(ResourceStrings.ResolveString(548604150) + ex.Message, this);
		}
	}

	/// <summary>
	/// Returns null only after it has shown an error, which AdvanceAsync treats as a stop. When the
	/// second tuple value is true, the empty array is returned without an error.
	/// </summary>
	private async Task<ParameterBase[]> LoadParametersAsync(CatalogItem item)
    {
		ParameterBase[] parameters = Array.Empty<ParameterBase>();
		if (item.HasParameters)
		{
			var (array, flag) = await GetEntityParametersAsync(item.Id);
			if (!flag)
			{
				if (CollectionUtil.IsListNullOrEmpty(array))
				{
					ShowError(ResourceStrings.ResolveString(548652715) + item.Name + ResourceStrings.ResolveString(548652611));
					return null;
				}
				parameters = array;
			}
		}
		return parameters;
	}

	protected override async Task<ComputationItem?> StartComputationAsync(KeyValuePair<string, string>[] parameters, Query? queryOverride, string? inputDatasetTicket, string? uploadContextId)
    {
		// Optional settings come from the command context: a custom query, a replaced computation,
		// and the result type of the stored catalog item.
		ExtendedMorphSdk.ComputationStartOptions options = ExtendedMorphSdk.ComputationStartOptions.FromParameters(parameters)
			.WithCustomQuery(queryOverride)
			.ReplaceComputation(GetReplacedComputationId())
			.RetrieveExtInfoOnFinish()
			.WithAssetResultType(GetCatalogItem2().ResultType);

		// The input dataset ticket is attached only for items that accept an input dataset, and
		// the upload context only when it is non-empty.
		if (GetCatalogItem().AcceptsInputDataset)
		{

			options.WithInputDatasetTicket(inputDatasetTicket);
		}
		if (!string.IsNullOrEmpty(uploadContextId))
		{
			options.UploadContextId = uploadContextId;
		}
		// The causality id is recorded before the command starts, so the dialog can match monitor
		// updates to this run.
		SetComputationKey(options.CausalityId);
		ComputationItem comp = await ServerLinkHub.GetComputationMonitor().StartCommand(GetCatalogItem2().Id, GetCommand().Id, options, CancellationToken.None);
		// The callback fires only when the monitor returns a computation; a null result is passed
		// back to the caller silently.
		if (comp != null)
		{
			GetOnCompleted()?.Invoke(GetCommand(), comp);
		}
		return comp;
	}

	public static async void OpenItemWindowAsync(CatalogItem item, KeyValuePair<string, string>[] queryParameters, CatalogItemCommandBase command, IDataset dataset, int? column, int? row, Action<CatalogItemCommandBase, ComputationItem> onCompleted, Window ownerWindow, string resultText)
    {
		// A null fetch result ends the method with no dialog shown.
		CatalogItem catalogItem = await CatalogOperations.GetItemAsync(item.Id, true, true, true, true, Morph.Global.MainWindow);
		if (catalogItem == null)
		{
			return;
		}
		CatalogItem targetItem;
		// An Item target runs the command against a different catalog item, which must carry an
		// ItemId; otherwise the fetched item is its own target.
		if (command.Target.TargetType == CatalogItemCommandTargetType.Item)
		{
			if (!command.Target.ItemId.HasValue)
			{
				MessageDialogs.ShowError(ResourceStrings.ResolveString(548651952), ownerWindow);
				return;
			}
			targetItem = await CatalogOperations.GetItemAsync(command.Target.ItemId.Value, true, true, true, true, Morph.Global.MainWindow);
			if (targetItem == null)
			{
				return;
			}
		}
		else
		{
			targetItem = catalogItem;
		}
		// The dialog shows the target item read-only, while catalogItem keeps the item the command
		// came from; the setters must all run before ShowDialog, because AdvanceAsync reads them.
		CatalogItemDialog window = new(targetItem);
		window.SetReadOnly(true);
		window.SetCatalogItem2(catalogItem);
		window.SetCommand(command);
		window.SetQueryParameters(queryParameters);
		window.SetDataset(dataset);
		window.Column = column;
		window.Row = row;
		window.SetOnCompleted(onCompleted);
		window.Owner = ownerWindow;
		// Dataset results give the dialog a file path; any other result uses the caller's
		// resultText as the input name.
		if (catalogItem.Result is DatasetResult datasetResult)
		{
			window.SetSpaceFilePath(datasetResult.FilePath);
		}
		else
		{
			window.SetResultInputName(resultText);
		}
		window.ShowDialog();
	}

	/// <summary>
	/// Processes command parameters in order and stops at the first hard failure, returning null
	/// with errorMessage set. Assignment warnings do not stop it; they are collected into message.
	/// </summary>
	public static List<ParameterBase>? BuildParameters(ParameterBase[] parameters, KeyValuePair<string, string>[] queryParameters, CatalogItemCommandBase command, CatalogItem item, IDataset dataset, int? row, out string errorMessage, out string message)
    {
		errorMessage = string.Empty;
		message = string.Empty;
		List<ParameterBase> list = new List<ParameterBase>();
		foreach (CommandParameter commandParameter in command.Parameters)
		{
			// Column parameters name a field in the dataset, which must exist; its position in
			// Fields becomes the cell index.
			if (commandParameter.Value.Type == CommandParameterValueType.Column)
			{
				FSharpOption<IField> field = dataset.FindField(commandParameter.Value.Value);
				if (!OptionExt.IsSome(field))
				{
					errorMessage = ResourceStrings.ResolveString(548652529) + ContractsUtil.ColumnName(commandParameter.Value.Value) + ResourceStrings.ResolveString(548652474);
					return null;
				}
				int index = dataset.Fields.ToList().IndexOf(field.Value);
				// A column command binds the whole column as one text value, so every row must
				// produce a cell.
				if (command is CatalogItemColumnCommand columnCommand)
				{
					List<string> list2 = GetColumnValues(dataset, index);
					if (list2 == null)
					{
						errorMessage = ResourceStrings.ResolveString(548652451) + ContractsUtil.ColumnName(field.Value.Name) + ResourceStrings.ResolveString(548617795);
						return null;
					}
					string separator = GetColumnValuesSeparator(commandParameter.ParameterName, item, columnCommand.ColumnValuesSeparator.SeparatorType, columnCommand.ColumnValuesSeparator.CustomSeparator);
					if (!AssignTextParameter(commandParameter.ParameterName, string.Join(separator, list2), out var errorMessage1, out var message1, ref parameters, ref list))
					{
						errorMessage = errorMessage1;
						return null;
					}
					if (!string.IsNullOrEmpty(message1))
					{
						message = message + StringUtil.AppendIfNotEmpty(message, ResourceStrings.ResolveString(548604065)) + message1;
					}
					continue;
				}
				// Column parameters on any other command that is not a row command are skipped and
				// left unbound.
				if (!(command is CatalogItemRowCommand))
				{
					continue;
				}
				// Row commands need a non-null row here; row.Value throws on null.
				Cell cell = ContractsUtil.GetCell(dataset, index, row.Value);
				if (cell != null)
				{
					if (!AssignCellParameter(commandParameter.ParameterName, cell, out var errorMessage2, out var message2, ref parameters, ref list))
					{
						errorMessage = errorMessage2;
						return null;
					}
					if (!string.IsNullOrEmpty(message2))
					{
						message = message + StringUtil.AppendIfNotEmpty(message, ResourceStrings.ResolveString(548604065)) + message2;
					}
					continue;
				}
				errorMessage = $"{ResourceStrings.ResolveString(548652319)}{row.Value}{ResourceStrings.ResolveString(548652243)}{index}{ResourceStrings.ResolveString(548617795)}";
				return null;
			}
			if (commandParameter.Value.Type == CommandParameterValueType.DataDictionary)
			{
				// Data-dictionary parameters take their value from the query parameter with the
				// same key; Single throws if that key appears more than once.
				if (queryParameters.Any((KeyValuePair<string, string> pair) => pair.Key == commandParameter.Value.Value))
				{
					KeyValuePair<string, string> keyValuePair = queryParameters.Single((KeyValuePair<string, string> pair) => pair.Key == commandParameter.Value.Value);
					if (!AssignTextParameter(commandParameter.ParameterName, keyValuePair.Value, out var errorMessage3, out var message3, ref parameters, ref list))
					{
						errorMessage = errorMessage3;
						return null;
					}
					if (!string.IsNullOrEmpty(message3))
					{
						message = message + StringUtil.AppendIfNotEmpty(message, ResourceStrings.ResolveString(548604065)) + message3;
					}
					continue;
				}
				errorMessage = ResourceStrings.ResolveString(548652226) + ContractsUtil.ParameterName(commandParameter.Value.Value) + ResourceStrings.ResolveString(548652168);
				return null;
			}
			// Any other value type is bound as literal text.
			if (!AssignTextParameter(commandParameter.ParameterName, commandParameter.Value.Value, out var errorMessage4, out var message4, ref parameters, ref list))
			{
				errorMessage = errorMessage4;
				return null;
			}
			if (!string.IsNullOrEmpty(message4))
			{
				message = message + StringUtil.AppendIfNotEmpty(message, ResourceStrings.ResolveString(548604065)) + message4;
			}
		}
		return list;
	}

	/// <summary>
	/// A multi-value asset filter named like the parameter, with a non-empty separator, takes
	/// priority over the command's configured separator. Example: values a, b, c and a filter
	/// separator of ";" give "a;b;c".
	/// </summary>
	private static string GetColumnValuesSeparator(string parameterName, CatalogItem item, TextSeparatorType separatorType, string customSeparator)
    {
		if (item.Result is IHasAssetFilters hasAssetFilters)
		{
			IAssetFilter assetFilter = hasAssetFilters.AssetFilters.FirstOrDefault(filter => filter.Name == parameterName);
			if (assetFilter != null && assetFilter!.MultipleValues && !string.IsNullOrEmpty(assetFilter.Separator))
			{
				return assetFilter.Separator;
			}
		}
		return TextSeparator.TextSeparatorToString(separatorType, customSeparator);
	}

	/// <summary>
	/// Reads rows 0 to Length-1 and returns null if any cell is missing, so no partial column is
	/// ever bound. An empty dataset gives an empty list, which joins to an empty string.
	/// </summary>
	private static List<string>? GetColumnValues(IDataset dataset, int columnIndex)
    {
		List<string> list = new List<string>();
		for (int i = 0; i <= dataset.Length - 1; i++)
		{
			Cell cell = ContractsUtil.GetCell(dataset, columnIndex, i);
			if (cell != null)
			{
				list.Add(cell.ToString());
				continue;
			}
			return null;
		}
		return list;
	}

	private bool IsTargetModule(CatalogItemModuleInfo moduleInfo)
    {
		return moduleInfo.ModuleName == GetCommand().Target.ModuleName;
	}

	/// <summary>
	/// Handed to parameterInput.ValidateEditors in AdvanceAsync as the action it may invoke.
	/// </summary>
	private void ShowParameters()
    {
		SetViewState(ViewState.Parameters);
	}

	/// <summary>
	/// Looks the parameter up by name; SingleOrDefault throws if two parameters share a name. A
	/// missing parameter and a non-writeable parameter each produce their own error.
	/// </summary>
	private static bool AssignTextParameter(string parameterName, string text, out string? errorMessage, out string? message, ref ParameterBase[] parameters, ref List<ParameterBase> boundParameters)
    {
		errorMessage = string.Empty;
		message = string.Empty;
		ParameterBase parameterBase = parameters.SingleOrDefault((ParameterBase p) => p.Name == parameterName);
		if (parameterBase is IWriteableParameter writeableParameter)
		{
			// A rejected text becomes a warning, not a failure: the parameter is still added to
			// the bound list without its Value being set, and true is returned.
			var assignError = writeableParameter.AssignText(text);
			if (OptionExt.IsSome(assignError))
			{
				message = assignError.Value.Message;
			}
			else
			{
				parameterBase.Value = text;
			}
			boundParameters.Add(parameterBase);
			return true;
		}
		if (parameterBase == null)
		{
			errorMessage = ResourceStrings.ResolveString(548652226) + parameterName + ResourceStrings.ResolveString(548652060);
		}
		else
		{
			errorMessage = ResourceStrings.ResolveString(548652196) + parameterName + ResourceStrings.ResolveString(548652149);
		}
		return false;
	}

	private static bool AssignCellParameter(string parameterName, Cell cell, out string? errorMessage, out string? message, ref ParameterBase[] parameters, ref List<ParameterBase> boundParameters)
    {
		errorMessage = string.Empty;
		message = string.Empty;
		ParameterBase parameterBase = parameters.SingleOrDefault((ParameterBase p) => p.Name == parameterName);
		if (parameterBase is IWriteableParameter writeableParameter)
		{
			// Same contract as AssignTextParameter, but the value comes from a cell: on success
			// the cell is deconstructed into the parameter instead of being assigned as text.
			var assignError = writeableParameter.AssignCell(cell);
			if (OptionExt.IsSome(assignError))
			{
				message = assignError.Value.Message;
			}
			else
			{
				writeableParameter.Deconstruct(cell);
			}
			boundParameters.Add(writeableParameter as ParameterBase);
			return true;
		}
		if (parameterBase == null)
		{
			errorMessage = ResourceStrings.ResolveString(548652226) + parameterName + ResourceStrings.ResolveString(548652060);
		}
		else
		{
			errorMessage = ResourceStrings.ResolveString(548652196) + parameterName + ResourceStrings.ResolveString(548652149);
		}
		return false;
	}
}
