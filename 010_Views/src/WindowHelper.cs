/*
 * Static helpers for WPF views: random placement of controls and windows, formula evaluation
 * against a project's selected module, rounding, text-encoding detection into an encoding control,
 * a background highlight fade and a WebView2 version check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Web.WebView2.Core;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.Workflow.Workspace;

internal static partial class WindowHelper
{
	/// <summary>
	/// With no origin, the point falls in the top-left quarter of the control, and a control under
	/// 4 pixels wide gives x = 0. With an origin, each axis is offset by 1 to 99, since the upper
	/// bound of Random.Next is exclusive.
	/// </summary>
	public static Point GetRandomPosition(UserControl control, Point? origin)
	{
		Random random = new Random();
		if (!origin.HasValue)
		{
			int maxX = (int)(control.ActualWidth / 4.0);
			int maxY = (int)(control.ActualHeight / 4.0);
			int x = random.Next(0, maxX);
			int y = random.Next(0, maxY);
			return new Point(x, y);
		}
		int offsetX = random.Next(1, 100);
		int offsetY = random.Next(1, 100);
		return new Point(origin.Value.X + offsetX, origin.Value.Y + offsetY);
	}

	public static string EvaluateExpression(TypifiedExpression expression, Project project)
	{
		if (expression == null)
		{
			return string.Empty;
		}
		// Only non-percalculated expressions are evaluated; a percalculated value is returned as
		// it stands.
		if (expression.Type != TypifiedExpressionType.percalculated)
		{
			return EvaluateFormula(expression.Value, project, out var _);
		}
		return expression.Value;
	}

	public static string EvaluateFormula(string formula, Project project, out bool isError)
	{
		if (string.IsNullOrEmpty(formula))
		{
			isError = false;
			return string.Empty;
		}
		// The formula is evaluated against a new Model built from the project's selected module,
		// and isError is copied from the resulting cell.
		Morph.FSContracts.Cell cell = Morph.Engine.Expressions.Formula.EvaluateGlobalFormulaNoWarnings(formula, new Morph.Engine.Model(project.SelectedModule));
		isError = cell.IsError;
		if (cell != null)
		{
			return cell.Content;
		}
		return string.Empty;
	}

	/// <summary>
	/// Rounds to the nearest multiple of step and clamps it at zero. For example, 37 with step 10
	/// gives 40, and -12 gives 0. Math.Round rounds half to even, so 25 with step 10 gives 2.5,
	/// which rounds to 2, so 20.
	/// </summary>
	public static double RoundToMultiple(double value, int step)
	{
		double num = Math.Round(value / step);
		if (num < 0.0)
		{
			num = 0.0;
		}
		return num * step;
	}

	/// <summary>
	/// Does nothing without an owner. Otherwise the window is placed 1 to maxOffset - 1 pixels from
	/// the owner's top-left corner. Near the right or bottom edge, within margin, the offset flips
	/// to the other side. A position past the left or top edge is reset to 0. maxOffset must be at
	/// least 1.
	/// </summary>
	public static void OffsetWindowFromOwner(Window window, int maxOffset, int margin)
	{
		if (!(window.Owner == null))
		{
			Random random = new Random();
			int num = random.Next(1, maxOffset);
			int num2 = random.Next(1, maxOffset);
			double num3 = window.Owner.Left + num;
			double num4 = window.Owner.Top + num2;
			if (num3 >= SystemParameters.VirtualScreenWidth - margin)
			{
				num3 = window.Owner.Left - num;
			}
			if (num3 <= SystemParameters.VirtualScreenLeft - window.Width)
			{
				num3 = 0.0;
			}
			if (num4 >= SystemParameters.VirtualScreenHeight - margin)
			{
				num4 = window.Owner.Top - num2;
			}
			if (num4 <= SystemParameters.VirtualScreenTop - window.Height)
			{
				num4 = 0.0;
			}
			window.Left = num3;
			window.Top = num4;
		}
	}

	public static bool TryGetTextEncoding(TypifiedPath path, Project project, Module module, Morph.Controls.TextEncodingControl control, MetaDataset metaDataset)
	{
		TextEncodingType encodingType;
		// The control's EncodingType is changed only when detection succeeds; on failure it keeps
		// its current value.
		bool num = DataDriversUtil.TryGetEncoding(path, project, module.Parameters, out encodingType, metaDataset);
		if (num)
		{
			control.EncodingType = encodingType;
		}
		return num;
	}

	public static bool TryGetTextEncoding(string path, Morph.Controls.TextEncodingControl control)
	{
		TextEncodingType encodingType;
		bool num = DataDriversUtil.TryGetEncoding(path, out encodingType);
		if (num)
		{
			control.EncodingType = encodingType;
		}
		return num;
	}

	/// <summary>
	/// Draws the eye to a control that was just shown or chosen: its background fades from the system
	/// highlight colour back to its own colour (transparent where it has no solid one) in half a second.
	/// </summary>
	public static void FadeBackground(Control control)
	{
		Color to = (control.Background as SolidColorBrush)?.Color ?? Colors.Transparent;
		FadeBackground(control, SystemColors.HighlightColor, to, 500);
	}

	public static void FadeBackground(Control control, Color from, Color to, int milliseconds)
	{
		Control tag = control;
		// The original brush is cloned first, and the clone is put back when the animation
		// completes, so the control ends with its own brush, or none if it had none.
		Brush brush = tag.Background?.Clone();
		ColorAnimation colorAnimation = new ColorAnimation
		{
			From = from,
			To = to
		};
		colorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
		colorAnimation.Completed += delegate
		{
			tag.Background = brush;
		};
		// A control with no background gets a temporary solid brush so there is a brush to
		// animate.
		if (tag.Background == null)
		{
			tag.Background = new SolidColorBrush(to);
		}
		tag.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
	}

	public static void ActivateParentWindow(Control control)
	{
		Window.GetWindow(control)?.Activate();
	}

	public static string GetPrimaryMetadata()
	{
		return Morph.Wpf.Common.Utils.WpfUtil.GetMetadataValue(ResourceStrings.ResolveString(548435680));
	}

	public static string GetSecondaryMetadata()
	{
		return Morph.Wpf.Common.Utils.WpfUtil.GetMetadataValue(ResourceStrings.ResolveString(548435602));
	}

	/// <summary>
	/// Returns false when no WebView2 runtime is found, otherwise compares the installed version
	/// with a minimum; other exceptions, such as a version string that can't be parsed, are not
	/// caught.
	/// </summary>
	public static bool IsWebView2Available()
	{
		try
		{
			Version version = new Version(CoreWebView2Environment.GetAvailableBrowserVersionString());
			Version version2 = new Version(ResourceStrings.ResolveString(548435641));
			return version >= version2;
		}
		catch (WebView2RuntimeNotFoundException)
		{
			return false;
		}
	}
}
