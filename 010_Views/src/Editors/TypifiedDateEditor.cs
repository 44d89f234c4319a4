/*
 * A WPF control that edits a TypifiedDate either as a fixed date in a date picker or as a named
 * parameter in a combo box, with a small radio selector switching between the two. The constructor
 * stacks both editors in the first grid column and puts the selector in the second, and only the
 * editor matching the current type is made visible. The date arrives through a two-way dependency
 * property whose change callback calls SetTypifiedDate. Edits are written back into that same
 * TypifiedDate object by UpdateValue and announced through ValueChanged and TypeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Controls.DateTimeControls;
using Morph.Parameters;

namespace Editors {
	internal sealed class TypifiedDateEditor : UserControl {
		private readonly RadioSelectionControl typeSelector;
		private readonly DatePickerEx datePicker;
		private readonly ParameterComboBox parameterBox;
		private DateTime? dateValue;
		private string parameterValue = string.Empty;
		private TypifiedDate typifiedDate;
		/// <summary>
		/// True only while UpdateVisibility pushes the cached date into the picker, so that the
		/// picker's change handler skips raising ValueChanged for that set.
		/// </summary>
		private bool loadingDate;

		public static readonly DependencyProperty TypifiedDateProperty = DependencyProperty.Register(
			StringTable.Get(1647219276),
			typeof(TypifiedDate),
			typeof(TypifiedDateEditor),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnTypifiedDateChanged));

		public TypifiedDateEditor() {
			var grid = new Grid();

			WpfUtil.AddGridColumns(grid, new[] {
				new GridLength(1, GridUnitType.Star),
				GridLength.Auto,
			});

			typeSelector = new RadioSelectionControl {
				Width = 24,
				Height = 24,
				ToolTip = StringTable.Get(1647219216),
				SelectedItemValue = StringTable.Get(1647219257)
			};
			typeSelector.SelectionChanged += OnTypeSelectionChanged;
			WpfUtil.AddToGrid(typeSelector, grid, 1, 0, 1, 1);

			datePicker = new DatePickerEx {
				Height = 24
			};

			// Keeps dateValue and the parameter box's proposed value for a new parameter in step
			// with the picked date; clearing the date leaves the proposed value empty.
			datePicker.SelectedDateChanged +=
				(e, s) => {
					dateValue = datePicker.SelectedDate;

					if (dateValue.HasValue) {
						parameterBox.NewParameterValue = dateValue.Value.ToString(StringTable.Get(1647301468));
					}
					else {
						parameterBox.NewParameterValue = string.Empty;
					}

					UpdateValue();
					if (!loadingDate) {
						OnValueChanged(s);
					}
				};

			WpfUtil.AddToGrid(datePicker, grid, 0, 0, 1, 1);

			parameterBox = new ParameterComboBox {
				Height = 24,
				NewParameterType = typeof(DateParameter)
			};

			parameterBox.SelectionChanged += OnParameterSelectionChanged;
			WpfUtil.AddToGrid(parameterBox, grid, 0, 0, 1, 1);
			Content = grid;
		}

		private void OnTypeSelectionChanged(object e, EventArgs s) {
			if (typifiedDate != null && typeSelector != null) {
				// The selector index is cast straight to the enum, so the selector's item order
				// must match the TypifiedDateType order.
				typifiedDate.Type = (TypifiedDateType) typeSelector.SelectedItemIndex;
				UpdateValue();
				UpdateVisibility();
				OnTypeChanged(EventArgs.Empty);
			}
		}

		private void OnParameterSelectionChanged(object e, SelectionChangedEventArgs s) {
			parameterValue = parameterBox.SelectedValue;
			UpdateValue();
			OnValueChanged(s);
		}

		/// <summary>
		/// Only the field of the active type is written. The other cached value stays in dateValue
		/// or parameterValue, so switching the type back restores what was entered before.
		/// </summary>
		private void UpdateValue() {
			if (typifiedDate != null) {
				if (typifiedDate.Type == TypifiedDateType.Date) {
					typifiedDate.DateValue = dateValue;
				}
				else if (typifiedDate.Type == TypifiedDateType.Parameter) {
					typifiedDate.Value = parameterValue;
				}
			}
		}

		private void UpdateVisibility() {
			if (typifiedDate.Type == TypifiedDateType.Date) {
				WpfUtil.SetVisibility(true, new UIElement[] { datePicker });
				WpfUtil.SetVisibility(false, new UIElement[] { parameterBox });
				loadingDate = true;
				datePicker.SelectedDate = dateValue;
				loadingDate = false;
			}
			else if (typifiedDate.Type == TypifiedDateType.Parameter) {
				WpfUtil.SetVisibility(true, new UIElement[] { parameterBox });
				WpfUtil.SetVisibility(false, new UIElement[] { datePicker });
				// Unhooking around Initialize keeps the load from reaching
				// OnParameterSelectionChanged, which would report it as a user edit through
				// ValueChanged.
				parameterBox.SelectionChanged -= OnParameterSelectionChanged;
				parameterBox.Initialize(parameterValue);
				parameterBox.SelectionChanged += OnParameterSelectionChanged;
			}
		}

		/// <summary>
		/// Needs a non-null typifiedDate, unlike FocusInput, which returns early on null.
		/// </summary>
		public bool ValidateInput() {
			return typifiedDate.Type == TypifiedDateType.Date ? datePicker.Validate(true, null) : parameterBox.Validate(StringTable.Get(1647303823), null);
		}

		public void FocusInput() {
			if (typifiedDate == null) {
				return;
			}

			if (typifiedDate.Type == TypifiedDateType.Date) {
				datePicker.Focus();
			}
			else {
				parameterBox.FocusInput();
			}
		}

		public string ParameterName {
			get => parameterBox.NewParameterName;
			set => parameterBox.NewParameterName = value;
		}

		private static void OnTypifiedDateChanged(DependencyObject e, DependencyPropertyChangedEventArgs s) {
			((TypifiedDateEditor) e).SetTypifiedDate((TypifiedDate) s.NewValue);
		}

		public TypifiedDate TypifiedDate {
			get => (TypifiedDate) GetValue(TypifiedDateProperty);
			set => SetValue(TypifiedDateProperty, value);
		}

		public void SetTypifiedDate(TypifiedDate e) {
			typifiedDate = e;

			if (typifiedDate != null) {
				// Only the cache for the active type is refreshed; the other cache keeps its
				// earlier value for a later type switch.
				if (typifiedDate.Type == TypifiedDateType.Date) {
					dateValue = typifiedDate.DateValue;
				}
				else {
					parameterValue = typifiedDate.Value;
				}

				typeSelector.SelectedItemIndex = (int) typifiedDate.Type;
				UpdateVisibility();
			}
			else {
				// With no date bound, the selector falls back to Date and both editors are hidden.
				typeSelector.SelectedItemIndex = (int) TypifiedDateType.Date;
				WpfUtil.SetVisibility(false, new UIElement[] { datePicker, parameterBox });
			}
		}

		public event EventHandler ValueChanged;
		public event EventHandler TypeChanged;

		protected void OnValueChanged(EventArgs e) {
			ValueChanged?.Invoke(this, e);
		}

		protected void OnTypeChanged(EventArgs e) {
			TypeChanged?.Invoke(this, e);
		}
	}
}
