/*
 * Provides a bordered grid layout for dialog parameter editors: an optional label row on top, the
 * subclass's editing element below, then optional note and error rows appended at the bottom.
 * Subclasses must call BuildLayout before anything else touches the grid, border or label, because
 * those are created there. Assigning Parameter fills the label from the display name and appends a
 * note row when the parameter has one. Value, read-only state, hint and the parameter collection
 * are stored values that subclasses may override, and change listeners are kept in one multicast
 * delegate raised through OnChanged.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Base class for an element showing/editing a value in a dialog
/// </summary>
abstract class ParameterEditorBase2 : UserControl
{
	/// <summary>
	/// Outer border that stays transparent and borderless until ShowError gives it a background,
	/// border and padding.
	/// </summary>
	private Border m_MainBorder;

	#region Member Fields

	private Grid _Grid;
	private EllipsisTextBlock _LabelTextBlock;
	private EllipsisTextBlock _AdditionalData;
	private bool _ShowLabel;
	private string _Value;
	private bool _IsReadOnly;
	private ParameterCollection _Mapper;

	protected ParameterBase parameter;
	private EventHandler _TextChangedEvent;
	private string _Hint = string.Empty;

	#endregion

	protected ParameterEditorBase2()
	{
	}

	/// <summary>
	/// Rows are appended in call order: with showLabel true the label takes row 0 and the element
	/// row 1, otherwise the element alone sits in row 0.
	/// </summary>
	protected void BuildLayout(bool showLabel, UIElement element)
	{
		_ShowLabel = showLabel;

		_Grid = new Grid();

		if (_ShowLabel)
		{
			WpfUtil.AddGridRow(_Grid, null, null);

			_LabelTextBlock = ControlFactory.CreateTextLabel(string.Empty, new Thickness(0, 0, 0, 5),
				HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, true, null);
			WpfUtil.AddToGrid(_LabelTextBlock, _Grid, 0, 0, 1, 1);
		}

		WpfUtil.AddGridRow(_Grid, null, null);
		// Column 0 and the row just added, so the element lands below the label when there is one.
		WpfUtil.AddToGrid(element, _Grid, 0, _Grid.RowDefinitions.Count - 1, 1, 1);

		m_MainBorder = ControlFactory.CreateBorder(_Grid, string.Empty, "SolidColorBrushBlack", new Thickness(0), null, null, null);
		Content = m_MainBorder;
	}

	/// <summary>
	/// Adds a note row under the current last row; a null or empty note adds nothing, and each
	/// non-empty call adds another row.
	/// </summary>
	public void SetNote(string noteText)
	{
		if (String.IsNullOrEmpty(noteText) == false)
		{
			WpfUtil.AddGridRow(_Grid, null, null);
			WpfUtil.AddToGrid(new NoteLinkView { Note = noteText, Margin = new Thickness(0, 3, 0, 0) },
				_Grid, 0, _Grid.RowDefinitions.Count - 1, 1, 1);
		}
	}

	/// <summary>
	/// Each call replaces any error shown before, so only one error row is present at a time.
	/// </summary>
	public void ShowError(string errorText)
	{
		if (String.IsNullOrEmpty(errorText) == false)
		{
			ClearError();
			WpfUtil.AddGridRow(_Grid, null, null);
			_AdditionalData = ControlFactory.CreateTextLabel(errorText, new Thickness(0, 5, 0, 0),
				HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
			WpfUtil.AddToGrid(_AdditionalData, _Grid, 0, _Grid.RowDefinitions.Count - 1, 1, 1);
			// The error state gives the border read-only text box colours, a 1-pixel frame and
			// 5-pixel padding, all of which ClearError reverts.
			m_MainBorder.Background = (Brush)base.FindResource("TextBoxReadOnlyBackgroundSolidColor");
			m_MainBorder.BorderBrush = (Brush)base.FindResource("TextBoxReadOnlyBorderColor");
			m_MainBorder.BorderThickness = new Thickness(1);
			m_MainBorder.Padding = new Thickness(5);
		}
	}

	public void ClearError()
	{
		// The label reference is reset, so a second call removes nothing.
		if (_AdditionalData != null)
		{
			_Grid.Children.Remove(_AdditionalData);
			_AdditionalData = null;
			// Removes the grid's last row definition; ShowError appends the error row at the end
			// of the grid.
			_Grid.RowDefinitions.RemoveAt(_Grid.RowDefinitions.Count - 1);
			m_MainBorder.Background = (Brush)base.FindResource("TextBoxReadOnlyBackgroundTransparentSolidColor");
			m_MainBorder.BorderBrush = null;
			m_MainBorder.BorderThickness = new Thickness(0);
			m_MainBorder.Padding = new Thickness(0);
		}
	}

	public virtual void OnHeaderChanged(string header)
	{
	}

	/// <summary>
	/// The default accepts every value and never calls onInvalid.
	/// </summary>
	public virtual bool Validate(Action onInvalid)
	{
		return true;
	}

	public virtual string Value
	{
		get => _Value;
		set => _Value = value;
	}

	public virtual bool IsReadOnly
	{
		get => _IsReadOnly;
		set => _IsReadOnly = value;
	}

	public virtual void OnBrushChanged(Brush brush)
	{
	}

	public virtual void SetParameterForAdditionalData(ParameterBase additionalParameter)
	{
	}

	public virtual void RefreshDisplayedData(string displayedValue)
	{
		// Writes only to the label; without a label the text is ignored.
		if (_ShowLabel)
		{
			_LabelTextBlock.Text = displayedValue;
		}
	}

	public void HideHeader()
	{
		if (_ShowLabel)
		{
			WpfUtil.SetVisibility(false, _LabelTextBlock);
		}
	}

	/// <summary>
	/// _LabelTextBlock exists only when BuildLayout ran with showLabel true, and both header-weight
	/// methods read or write it directly.
	/// </summary>
	public bool IsHeaderBold()
	{
		return _LabelTextBlock.FontWeight == FontWeights.Bold;
	}

	public void SetHeaderBold(bool isBold)
	{
		_LabelTextBlock.FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
	}

	public virtual ParameterCollection GetParameters() => _Mapper;

	/// <summary>SetParameterCollection under the name the parameter values panel calls.</summary>
	public void SetAllParameters(ParameterCollection parameters) => SetParameterCollection(parameters);

	public virtual void SetParameterCollection(ParameterCollection parameterCollection)
	{
		_Mapper = parameterCollection;
	}

	public virtual string GetHint() => _Hint;

	public virtual void SetHint(string hint)
	{
		_Hint = hint;
	}

	protected string Localize(string textToLocalize)
	{
		return (Morph.CSContracts.Localization.Localizer.Localize(this, textToLocalize));
	}

	public virtual ParameterBase Parameter
	{
		get => parameter;
		// Setting null stores it and leaves label and notes untouched; each non-null assignment
		// with a note appends one more note row and keeps the earlier ones.
		set
		{
			parameter = value;
			if (parameter != null)
			{
				if (_ShowLabel)
				{
					RefreshDisplayedData(parameter.DisplayName);
				}

				// Add note-text if applicable
				if (parameter.HasNote)
				{
					SetNote(parameter.Note);
				}
			}
		}
	}

	/// <summary>
	/// Adds a handler which is called when the value has changed
	/// </summary>
	public void AddChangedHandler(EventHandler value)
	{
		// Lock-free add: read the delegate, build the combined one, and swap it in only if the
		// field still holds what was read; otherwise another thread changed it and the loop
		// retries with the newer value.
		var @event = _TextChangedEvent;
		while (true)
		{
			var comparand = @event;
			var value2 = (EventHandler)Delegate.Combine(comparand, value);
			@event = System.Threading.Interlocked.CompareExchange(ref _TextChangedEvent, value2, comparand);
			if ((object)@event != comparand)
			{
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Removes a handler which is called when the value has changed
	/// </summary>
	public void RemoveChangedHandler(EventHandler value)
	{
		// Same retry loop as AddChangedHandler, using Delegate.Remove; removing a handler that was
		// never added leaves the list unchanged.
		var @event = _TextChangedEvent;
		while (true)
		{
			var comparand = @event;
			var value2 = (EventHandler)Delegate.Remove(comparand, value);
			@event = System.Threading.Interlocked.CompareExchange(ref _TextChangedEvent, value2, comparand);
			if ((object)@event != comparand)
			{
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// OnChanged, raise the event.
	/// </summary>
	/// <param name="e">EventArgs</param>
	protected virtual void OnChanged(EventArgs e)
	{
		// With no handlers the field is null and nothing is raised.
		_TextChangedEvent?.Invoke(this, e);
	}
}
