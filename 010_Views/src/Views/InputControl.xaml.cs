/*
 * Edits the rules of a state catalog result and previews the state they compute for a chosen value
 * path. LoadFromState pushes the stored rules and value path into ruleEditor and starts a preview,
 * while SaveToState copies the editor's rules back to the result. ApplyArgs takes a new value path
 * from a SharedMemoryValueEditor sender. Each preview cancels the previous one through
 * _cancelToken, and meanings are fetched once and shared through _meaningsTask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.DataDrivers.Exceptions;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Controls;
using Morph.Wpf.Common.Utils;
using ItemCollection = System.Windows.Controls.ItemCollection;

namespace Views;

internal sealed partial class StateEditorPage : CatalogResultControl
{
	private IReadOnlyDictionary<string, CatalogStateMeaning> _catalogMeanings;

	/// <summary>
	/// Once set, every caller of EnsureMeaningsAsync awaits this same task instead of starting a
	/// new load.
	/// </summary>
	private Task _meaningsTask;

	private CancellationTokenSource _cancelToken;

	private string valuePath = string.Empty;

	public StateEditorPage()
	{
		InitializeComponent();
		Loaded += OnLoaded;
	}

	public override void LoadFromState()
	{
		// Does nothing when the current result is not a StateResult.
		if (GetStateResult() == null)
		{
			return;
		}

		ruleEditor.LoadRules(GetStateResult()!.Rules, _catalogMeanings);
		SetValuePath(GetStateResult()!.ValuePath);
		RefreshState();
	}

	public override void SaveToState()
	{
		if (GetStateResult() == null)
		{
			return;
		}

		GetStateResult()!.Rules = ruleEditor.GetRules();
	}

	public override void ApplyArgs(CatalogItemViewBase sender)
	{
		if (sender is SharedMemoryValueEditor editor)
		{
			SetValuePath(editor.GetValue());
			RefreshState();
		}
	}

	private void OnDataMapChanged(object sender, EventArgs e)
	{
		RefreshState();
	}

	public string GetValuePath()
	{
		return valuePath;
	}

	public void SetValuePath(string value)
	{
		valuePath = value;
	}

	public StateResult? GetStateResult()
	{
		return GetResult() as StateResult;
	}

	private async Task EnsureMeaningsAsync()
	{
		// LoadMeaningsAsync catches its own exceptions, so this task completes normally even after
		// a failed load and is not retried.
		if (_meaningsTask != null)
		{
			await _meaningsTask;
			return;
		}

		_meaningsTask = LoadMeaningsAsync();
		await _meaningsTask;
	}

	private async Task LoadMeaningsAsync()
	{
		try
		{
			using (BusyCursorScope.Begin())
			{
				var catalogMeanings = await CatalogOperations.GetStateMeaningsAsync(CancellationToken.None);

				// Entries with null or empty keys are dropped, and a duplicate key makes
				// ToDictionary throw into the catch below.
				_catalogMeanings = catalogMeanings
					.Where(_item => !string.IsNullOrEmpty(_item.Key))
					.ToDictionary(_item => _item.Key, _item => _item);
			}

			ruleEditor.SetMeanings(_catalogMeanings);
		}
		catch (Exception ex)
		{
			ExceptionDialog.ShowException(ex, Window.GetWindow(this));
		}
	}

	public async void RefreshState()
	{
		// Cancelling before the empty-path check also stops a running preview when the path is
		// cleared.
		CancelPending();

		if (string.IsNullOrEmpty(GetValuePath()))
		{
			return;
		}

		// The preview runs on a temporary item, so the stored StateResult is left unchanged.
		var item = new CatalogItem { Name = ResourceStrings.ResolveString(548548719), ResultType = CatalogResultType.State };
		var result = (item.Result as StateResult)!;
		result.ValuePath = GetValuePath();
		result.Rules = ruleEditor.GetRules();

		_cancelToken = new CancellationTokenSource();

		var computedState = await CatalogOperations.PreviewStateAsync(item, Window.GetWindow(this), _cancelToken);

		// A null result leaves the labels showing their previous text.
		if (computedState is not null)
		{
			valueLabel.Text = computedState.ValueText;
			meaningLabel.Text = computedState.MeaningDisplayName ?? computedState.MeaningKey;

			var brush = CatalogOperations.ParseBrush(computedState.MeaningColor);
			if (brush is not null)
			{
				meaningLabel.SetBackground(brush);
			}
			else
			{
				// A missing or unparseable colour resets the background to the theme's box brush.
				meaningLabel.SetBackground((Brush)FindResource("ui.box.bg"));
			}
		}
	}

	public void CancelPending()
	{
		_cancelToken?.Cancel();
	}
}
