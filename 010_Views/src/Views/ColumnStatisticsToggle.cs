using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ServiceNow;
using Morph.FSContracts;
using static Morph.Global;
using Morph.Wpf.Common.Utils;

#pragma warning disable 1591
namespace Views
{
	internal sealed class ColumnStatisticsToggle : ToggleButton
	{
		private readonly TextBlock summaryText;

		private readonly RadioButtonGroup statisticOptions;

		private readonly Popup optionsPopup;

		private bool suppressToggle;

		private MetaColumn currentColumn;

		private ColumnProfile currentProfile;

		public ColumnStatisticsToggle()
		{
			base.Width = 120;
			base.Template = (ControlTemplate)FindResource("ToggleButtonNormalTemplate");
			base.FocusVisualStyle = (Style)FindResource("StretchFocusVisual");
			summaryText = global::ControlFactory.CreateTextBlock("", new Thickness(4, 2, 4, 2), HorizontalAlignment.Left,
				VerticalAlignment.Center, false, true, false, null, null);
			Content = summaryText;
			statisticOptions = new RadioButtonGroup
			{
				ButtonOrientation = Orientation.Vertical, Focusable = false
			};
			statisticOptions.SelectionChanged += new StringEventHandler(OnStatisticSelected);
			Border border = global::ControlFactory.CreateBorder(statisticOptions, "ComboBoxNormalBorderBrush", "ComboBoxNormalBackgroundBrush",
				new Thickness(1), null, null, null);
			optionsPopup = new Popup
			{
				MinWidth = 120,
				PlacementTarget = this,
				Placement = PlacementMode.Bottom,
				StaysOpen = false,
				Child = border
			};
			optionsPopup.Closed += new EventHandler(OnPopupClosed);
		}

		protected override void OnChecked(RoutedEventArgs e)
		{
			if (suppressToggle)
			{
				return;
			}
			if (!string.IsNullOrEmpty(statisticOptions.ItemsText) && !optionsPopup.IsOpen)
			{
				optionsPopup.IsOpen = true;
			}
			base.OnChecked(e);
		}

		protected override void OnUnchecked(RoutedEventArgs e)
		{
			if (suppressToggle)
			{
				return;
			}
			if (!string.IsNullOrEmpty(statisticOptions.ItemsText) && optionsPopup.IsOpen)
			{
				optionsPopup.IsOpen = false;
			}
			base.OnUnchecked(e);
		}

		private void OnPopupClosed(object sender, EventArgs e)
		{
			suppressToggle = true;
			if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
			{
				base.IsChecked = false;
			}
			suppressToggle = false;
		}

		private void OnStatisticSelected(object sender, StringEventArgs e)
		{
			optionsPopup.IsOpen = false;
			RefreshSummary(false);
		}

		public void RefreshSummary(bool updateOptions)
		{
			if (currentProfile != null && currentProfile.NumCount > 0 && GetCurrentColumn() != null)
			{
				ColumnFormat format = GetCurrentColumn().Format;
				string[] options = new string[4]
				{
					EnumUtil.GetEnumDescription(ColumnStatistic.Sum) + ": " +
					(currentProfile.NumSum.HasValue ? ContractsUtil.FormatNumber(currentProfile.NumSum.Value, format, null) : "N/A"),
					EnumUtil.GetEnumDescription(ColumnStatistic.Min) + ": " +
					ContractsUtil.FormatNumber(currentProfile.MinNumber, format, null),
					EnumUtil.GetEnumDescription(ColumnStatistic.Max) + ": " +
					ContractsUtil.FormatNumber(currentProfile.MaxNumber, format, null),
					EnumUtil.GetEnumDescription(ColumnStatistic.Avg) + ": " +
					(currentProfile.NumAvg.HasValue ? ContractsUtil.FormatNumber(currentProfile.NumAvg.Value, format, null) : "N/A")
				};
				string selectedText = options[(int) GetSelectedStatistic()];
				summaryText.Text = selectedText;
				if (updateOptions)
				{
					statisticOptions.SetOptions(options);
				}
				base.IsEnabled = true;
				summaryText.Foreground = (Brush) FindResource("ComboBoxNormalForegroundBrush");
			}
			else
			{
				summaryText.Text = EnumUtil.GetEnumDescription(GetSelectedStatistic()) + ": N/A";
				statisticOptions.ItemsText = string.Empty;
				base.IsEnabled = false;
				summaryText.Foreground = (Brush) FindResource("ComboBoxReadonlyForegroundBrush");
			}
			ToolTip = summaryText.Text;
		}

		public void Reset()
		{
			SetCurrentColumn(null);
			SetCurrentProfile(null);
		}

		public MetaColumn GetCurrentColumn()
		{
			return currentColumn;
		}

		public void SetCurrentColumn(MetaColumn column)
		{
			currentColumn = column;
		}

		public ColumnStatistic GetSelectedStatistic()
		{
			return (ColumnStatistic) statisticOptions.SelectedIndex;
		}

		public void SetSelectedStatistic(ColumnStatistic statistic)
		{
			statisticOptions.SelectedIndex = (int) statistic;
		}

		public ColumnProfile GetCurrentProfile()
		{
			return currentProfile;
		}

		public void SetCurrentProfile(ColumnProfile profile)
		{
			currentProfile = profile;
			RefreshSummary(true);
		}
	}
}
