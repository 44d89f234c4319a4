/*
 * Four WPF pieces used by the views. A progress window shows elapsed time and a status line, and
 * lets the user cancel a caller-supplied CancellationTokenSource. A date selector edits a
 * TypifiedDate in place, as either a fixed date or the name of a project parameter. A link panel
 * lists items as clickable links and raises one event, carrying the item id, when a link is
 * clicked or Space is pressed on it. A small converter maps between boxed ints and enum values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class ProgressWindow : Window
	{
		/// <summary>
		/// Set by StartTimer; each tick subtracts it from DateTime.Now to get the shown duration.
		/// </summary>
		internal DateTime startTime;

		/// <summary>
		/// The window only ever calls Cancel on this source; when it is null the Cancel button does
		/// nothing.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// Both public constructors chain here, so InitializeComponent runs before they touch
		/// progressDetails and before the saved placement is applied.
		/// </summary>
		private ProgressWindow()
		{
			this.InitializeComponent();
			base.Owner = (Window)AppContext.GetMainWindow();
			this.RestorePlacement();
		}

		/// <summary>
		/// Unlike the transformation overload, this one also sets an initial status text.
		/// </summary>
		public ProgressWindow(Project project, CancellationTokenSource cancellationTokenSource, string status) : this()
		{
			this.progressDetails.SetProject(project);
			this.StartTimer();
			this._cancellationTokenSource = cancellationTokenSource;
			this.SetStatus(status);
		}

		public ProgressWindow(TransformationBase transformation, CancellationTokenSource cancellationTokenSource) : this()
		{
			this.progressDetails.SetTransformation(transformation);
			this.StartTimer();
			this._cancellationTokenSource = cancellationTokenSource;
		}

		private void StartTimer()
		{
			// Taken just before the timer starts, so the first tick shows about one second.
			this.startTime = DateTime.Now;
			// The timer is not stored; it ticks once a second on the UI thread until the window
			// closes.
			DispatcherTimer timer = new DispatcherTimer();
			timer.Tick += new EventHandler(this.Timer_Tick);
			timer.Interval = new TimeSpan(0, 0, 1);
			// The lambda captures the local timer, which is the only way left to stop it.
			this.Closed += (s, a) => timer.Stop();
			timer.Start();
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			TimeSpan elapsed = DateTime.Now - this.startTime;
			// Hours come from the floored TotalHours rather than elapsed.Hours, so long runs keep
			// counting: 25h 3m 7s gives 25, 3, 7 instead of 1, 3, 7.
			this.elapsedText.Text = string.Format(StringTable.Get(-891152304), (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Clearing the override gives back the normal cursor once the window is shown.
			Mouse.OverrideCursor = null;
			WpfUtil.RemoveWindowCloseButton(this);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Disabling after Cancel makes the button a one-shot; with no source it stays enabled.
			if (this._cancellationTokenSource != null)
			{
				this._cancellationTokenSource.Cancel();
				this.cancelButton.IsEnabled = false;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Placement is saved on every close attempt, before the base class or any handler can
			// cancel the close.
			this.SavePlacement();
			base.OnClosing(e);
		}

		public void SetTransformation(TransformationBase transformation, DisplayState state)
		{
			this.progressDetails.UpdateTransformation(transformation, state);
		}

		public void SetStatus(string status)
		{
			// Newlines are stripped so the status fits one line; the tooltip carries the same
			// text.
			status = StringUtil.RemoveNewLines(status);
			this.statusText.Text = status;
			this.statusText.ToolTip = status;
			WpfUtil.Refresh(this.statusText);
		}

		private void RestorePlacement()
		{
			// Uses the same settings entry as SavePlacement, so the window reopens where it was
			// last closed.
			ConnectorBindingHelper.RestoreWindowPlacement(this, AppContext.GetSettings().RunProgressWindowLocationAndSize, true);
		}

		private void SavePlacement()
		{
			ConnectorBindingHelper.SaveWindowPlacement(this, AppContext.GetSettings().RunProgressWindowLocationAndSize);
		}
	}
	/// <summary>
	/// Both inputs share grid column 0 and only the one matching _typifiedDate.Type is visible.
	/// Edits are written straight into the TypifiedDate object held in _typifiedDate.
	/// </summary>
	internal sealed class TypifiedDateSelector : UserControl
	{
		private TypeOfDateComboBox _TypeOfDateComboBox;

		private DatePicker _TextBoxSourceDate;

		private ListSelector _ComboBoxSourceDate;

		/// <summary>
		/// Last picked fixed date, kept while parameter mode is shown so switching back restores
		/// it.
		/// </summary>
		private DateTime? _DateValue;

		private TypifiedDate _typifiedDate;
		/// <summary>
		/// Last chosen parameter name, kept while fixed-date mode is shown.
		/// </summary>
		private string _parameterName = string.Empty;

		/// <summary>
		/// Binds two-way by default. A new value replaces _typifiedDate through
		/// OnTypifiedDateChanged; after that the control changes that same object rather than
		/// setting the property again.
		/// </summary>
		public static readonly DependencyProperty TypifiedDateProperty = DependencyProperty.Register(StringTable.Get(-891055775), typeof(TypifiedDate), typeof(TypifiedDateSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(TypifiedDateSelector.OnTypifiedDateChanged)));
		public TypifiedDateSelector()
		{
			Grid grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
			this._TypeOfDateComboBox = new TypeOfDateComboBox
			{
				Width = 24.0,
				Height = 24.0,
				Margin = new Thickness(0.0),
				ToolTip = StringTable.Get(-891055475),
				PanelTip = StringTable.Get(-891055468)
			};
			// The type is the SelectedIndex cast to the enum, so the combo's item order must
			// follow TypifiedDateType values. The null checks skip selection changes made while no
			// date is loaded.
			this._TypeOfDateComboBox.SelectionChanged += delegate(object sender, EventArgs e)
			{
				if (this._typifiedDate != null && this._TypeOfDateComboBox != null)
				{
					this._typifiedDate.Type = (TypifiedDateType)this._TypeOfDateComboBox.SelectedIndex;
					this.UpdateVisibility();
					this.RaiseCommitted(EventArgs.Empty);
				}
			};
			WpfUtil.AddToGrid(this._TypeOfDateComboBox, grid, 1, 0, 1, 1);
			this._TextBoxSourceDate = new DatePicker
			{
				Height = 23.0
			};
			this._TextBoxSourceDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(this.DatePicker_SelectedDateChanged);
			WpfUtil.AddToGrid(this._TextBoxSourceDate, grid, 0, 0, 1, 1);
			this._ComboBoxSourceDate = new ListSelector
			{
				Height = 23.0,
				Margin = new Thickness(0.0)
			};
			this._ComboBoxSourceDate.SetParameterType(ParameterType.Date);
			this._ComboBoxSourceDate.SelectionChanged += new SelectionChangedEventHandler(this.ListSelector_SelectionChanged);
			WpfUtil.AddToGrid(this._ComboBoxSourceDate, grid, 0, 0, 1, 1);
			base.Content = grid;
		}

		private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			this._DateValue = this._TextBoxSourceDate.SelectedDate;
			if (this._DateValue.HasValue)
			{
				// The picked date is also copied as formatted text into the list selector.
				this._ComboBoxSourceDate.SetText(this._DateValue.Value.ToString(StringTable.Get(-891083244)));
			}
			else
			{
				this._ComboBoxSourceDate.SetText(string.Empty);
			}
			// ValueChanged is raised even when no date object is loaded and nothing was stored.
			this.UpdateValue();
			this.RaiseValueChanged(e);
		}

		private void ListSelector_SelectionChanged(object sender, EventArgs e)
		{
			this._parameterName = this._ComboBoxSourceDate.SelectedValue;
			this.UpdateValue();
			this.RaiseValueChanged(e);
		}

		/// <summary>
		/// Only the field matching the current Type is written: DateValue for FixedDate, Value for
		/// Parameter. Any other type leaves the object unchanged.
		/// </summary>
		private void UpdateValue()
		{
			if (this._typifiedDate != null)
			{
				if (this._typifiedDate.Type == TypifiedDateType.FixedDate)
				{
					this._typifiedDate.DateValue = this._DateValue;
					return;
				}
				if (this._typifiedDate.Type == TypifiedDateType.Parameter)
				{
					this._typifiedDate.Value = this._ComboBoxSourceDate.SelectedValue;
				}
			}
		}

		/// <summary>
		/// Requires a loaded date; both callers check for null first.
		/// </summary>
		private void UpdateVisibility()
		{
			if (this._typifiedDate.Type == TypifiedDateType.FixedDate)
			{
				WpfUtil.SetVisibility(true, new UIElement[]
				{
					this._TextBoxSourceDate
				});
				WpfUtil.SetVisibility(false, new UIElement[]
				{
					this._ComboBoxSourceDate
				});
				// Puts the remembered fixed date back into the picker after a switch from
				// parameter mode.
				this._TextBoxSourceDate.SelectedDate = this._DateValue;
				return;
			}
			if (this._typifiedDate.Type == TypifiedDateType.Parameter)
			{
				WpfUtil.SetVisibility(true, new UIElement[]
				{
					this._ComboBoxSourceDate
				});
				WpfUtil.SetVisibility(false, new UIElement[]
				{
					this._TextBoxSourceDate
				});
				// The handler is detached while the list is refilled, so filling and preselecting
				// _parameterName neither overwrites _parameterName nor raises ValueChanged.
				this._ComboBoxSourceDate.SelectionChanged -= new SelectionChangedEventHandler(this.ListSelector_SelectionChanged);
				// The choices are the parameter names of the current project, with the remembered
				// name preselected.
				this._ComboBoxSourceDate.FillItems(AppContext.GetProject().Parameters.Names, this._parameterName);
				this._ComboBoxSourceDate.SelectionChanged += new SelectionChangedEventHandler(this.ListSelector_SelectionChanged);
			}
		}

		/// <summary>
		/// Requires a loaded date. Any type other than FixedDate is validated through the list
		/// selector.
		/// </summary>
		public bool HasValidValue()
		{
			if (this._typifiedDate.Type == TypifiedDateType.FixedDate)
			{
				return this._TextBoxSourceDate.QueryIsValidForAll(true);
			}
			return this._ComboBoxSourceDate.QueryIsValidForAll(StringTable.Get(-891080796), null);
		}

		/// <summary>
		/// Does nothing while no date is loaded.
		/// </summary>
		public void FocusInput()
		{
			if (this._typifiedDate == null)
			{
				return;
			}
			if (this._typifiedDate.Type == TypifiedDateType.FixedDate)
			{
				this._TextBoxSourceDate.Focus();
				return;
			}
			this._ComboBoxSourceDate.Focus();
		}

		/// <summary>
		/// Reads and writes the list selector's tooltip text, not the selected parameter name.
		/// </summary>
		public string ParameterValue
		{
			get
			{
				return this._ComboBoxSourceDate.TooltipText;
			}
			set
			{
				this._ComboBoxSourceDate.TooltipText = value;
			}
		}

		private static void OnTypifiedDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((TypifiedDateSelector)sender).SetTypifiedDate((TypifiedDate)e.NewValue);
		}

		public TypifiedDate TypifiedDate
		{
			get
			{
				return (TypifiedDate)base.GetValue(TypifiedDateSelector.TypifiedDateProperty);
			}
			set
			{
				base.SetValue(TypifiedDateSelector.TypifiedDateProperty, value);
			}
		}

		/// <summary>
		/// Re-reads the type from the combo and flushes the current input into the object before
		/// returning it. Requires a date to have been loaded.
		/// </summary>
		public TypifiedDate GetTypifiedDate()
		{
			this._typifiedDate.Type = (TypifiedDateType)this._TypeOfDateComboBox.SelectedIndex;
			this.UpdateValue();
			return this._typifiedDate;
		}

		/// <summary>
		/// A null date resets the combo to its first item and hides both inputs. Otherwise only the
		/// field matching the type is loaded; the other keeps its earlier value.
		/// </summary>
		public void SetTypifiedDate(TypifiedDate typifiedDate)
		{
			this._typifiedDate = typifiedDate;
			if (this._typifiedDate != null)
			{
				if (this._typifiedDate.Type == TypifiedDateType.FixedDate)
				{
					this._DateValue = this._typifiedDate.DateValue;
				}
				else
				{
					this._parameterName = this._typifiedDate.Value;
				}
				this._TypeOfDateComboBox.SelectedIndex = (int)this._typifiedDate.Type;
				this.UpdateVisibility();
				return;
			}
			this._TypeOfDateComboBox.SelectedIndex = 0;
			WpfUtil.SetVisibility(false, new UIElement[]
			{
				this._TextBoxSourceDate,
				this._ComboBoxSourceDate
			});
		}

		/// <summary>
		/// Raised when the date or the parameter input changes.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Raised only when the user changes the date type.
		/// </summary>
		public event EventHandler Committed;
		protected void RaiseValueChanged(EventArgs e)
		{
			EventHandler eventHandler = this.ValueChanged;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}
		protected void RaiseCommitted(EventArgs e)
		{
			EventHandler eventHandler = this.Committed;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}
	}
	/// <summary>
	/// Each LinkItem becomes a LinkControl in a scrolling WrapPanel. Its id is kept in Tag and
	/// handed out through LinkActivated.
	/// </summary>
	internal sealed class LinkListPanel : UserControl
	{
		/// <summary>
		/// Both margins are read only when links are built or orientation changes, so later edits
		/// leave existing links unchanged.
		/// </summary>
		private double _outerMargin;
		private double _itemMargin;

		private ScrollContainer _scrollContainer = new ScrollContainer
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			Focusable = false
		};

		private WrapPanel _wrapPanel = new WrapPanel
		{
			Orientation = Orientation.Vertical
		};

		public LinkListPanel()
		{
			this.OuterMargin = 0.0;
			this.SetItemMargin(4.0);
			base.Content = this._scrollContainer;
			this._scrollContainer.Content = this._wrapPanel;
		}

		public double OuterMargin
		{
			get
			{
				return this._outerMargin;
			}
			set
			{
				this._outerMargin = value;
			}
		}

		public double GetItemMargin()
		{
			return this._itemMargin;
		}

		public void SetItemMargin(double value)
		{
			this._itemMargin = value;
		}

		public void SetLinks(IEnumerable<LinkItem> links)
		{
			// ToList copies the children first, because removing from a collection while
			// enumerating it throws. Handlers are detached before each control is removed.
			foreach (LinkControl current in this._wrapPanel.Children.OfType<LinkControl>().ToList<LinkControl>())
			{
				current.Click -= new RoutedEventHandler(this.Link_Click);
				current.RemoveKeyDownHandler(new KeyEventHandler(this.Link_KeyDown));
				this._wrapPanel.Children.Remove(current);
			}
			// Null only clears the panel; ClearLinks relies on this.
			if (links != null)
			{
				foreach (LinkItem current2 in links)
				{
					// The item gap goes on the trailing side along the flow: right when
					// horizontal, bottom when vertical. With outer 0 and item 4, vertical gives
					// (0,0,0,4).
					LinkControl linkControl = new LinkControl
					{
						Tag = current2.GetId(),
						LinkText = current2.GetDisplayName(),
						ToolTip = current2.GetComment(),
						Margin = (this._wrapPanel.Orientation == Orientation.Horizontal) ? new Thickness(this.OuterMargin, this.OuterMargin, this.GetItemMargin(), this.OuterMargin) : new Thickness(this.OuterMargin, this.OuterMargin, this.OuterMargin, this.GetItemMargin()),
						HorizontalAlignment = HorizontalAlignment.Left,
						TextTrimming = TextTrimming.CharacterEllipsis
					};
					linkControl.Click += new RoutedEventHandler(this.Link_Click);
					linkControl.AddKeyDownHandler(new KeyEventHandler(this.Link_KeyDown));
					this._wrapPanel.Children.Add(linkControl);
				}
			}
		}

		public void ClearLinks()
		{
			this.SetLinks(null);
		}

		private void Link_Click(object sender, RoutedEventArgs e)
		{
			this.ActivateLink(sender);
		}

		private void Link_KeyDown(object sender, KeyEventArgs e)
		{
			// Only Space activates and marks the event handled; other keys pass on.
			if (e.Key == Key.Space)
			{
				this.ActivateLink(sender);
				e.Handled = true;
			}
		}

		private void ActivateLink(object link)
		{
			// The cast holds because these handlers are attached only to LinkControls created in
			// SetLinks.
			object tag = ((LinkControl)link).Tag;
			this.RaiseLinkActivated(new ConnectorSelectedEventArgs(tag));
		}

		public bool IsHorizontalScrollEnabled()
		{
			// Only Auto counts as enabled; Visible or Hidden report false.
			return this._scrollContainer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
		}

		public void SetHorizontalScrollEnabled(bool value)
		{
			this._scrollContainer.HorizontalScrollBarVisibility = (value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
		}

		public Orientation GetOrientation()
		{
			return this._wrapPanel.Orientation;
		}

		public void SetOrientation(Orientation orientation)
		{
			this._wrapPanel.Orientation = orientation;
			// Margins are recomputed because the gap side depends on the new orientation.
			foreach (LinkControl current in this._wrapPanel.Children.OfType<LinkControl>())
			{
				current.Margin = ((this._wrapPanel.Orientation == Orientation.Horizontal) ? new Thickness(this.OuterMargin, this.OuterMargin, this.GetItemMargin(), this.OuterMargin) : new Thickness(this.OuterMargin, this.OuterMargin, this.OuterMargin, this.GetItemMargin()));
			}
		}

		public event ItemEventHandler LinkActivated;
		protected void RaiseLinkActivated(ConnectorSelectedEventArgs e)
		{
			ItemEventHandler itemEventHandler = this.LinkActivated;
			if (itemEventHandler != null)
			{
				itemEventHandler(this, e);
			}
		}
	}
	/// <summary>
	/// Convert turns an enum or int into a boxed int, such as a selected index. ConvertBack turns
	/// that number into a member of the target enum, so 1 becomes the member whose value is 1.
	/// </summary>
	public sealed class IntegerValueConverter : IValueConverter
	{
		public object ToInt(object value)
		{
			// The unboxing cast accepts only a boxed int or an enum whose underlying type is int.
			// A long or a string throws InvalidCastException, and null throws
			// NullReferenceException.
			return (int)value;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return this.ToInt(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Enum.ToObject(targetType, value);
		}
	}
}
