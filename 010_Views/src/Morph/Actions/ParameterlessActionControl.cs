/*
 * Shows an action editor with no editable settings, only a localized explanatory text placed in
 * the single cell of a new grid, so its property-change subscription hooks do nothing.
 */
using System.Windows;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal class ParameterlessActionControl : ActionEditorBase
{
	public ParameterlessActionControl()
	{
		System.Windows.Controls.Grid grid = new ();
		Content = grid;
		WpfUtil.AddToGrid(
			ControlFactory.CreateTextBlock(
				Localize(AcSpecialRes.PostEvaluationBlurb),
				new Thickness(5, 0, 0, 20),
				HorizontalAlignment.Stretch,
				VerticalAlignment.Center,
				true,
				false,
				false,
				null,
				null),
			grid,
			0,
			0,
			1,
			1);
	}

	protected override void SubscribePropertyChanged()
	{
	}

	protected override void UnsubscribePropertyChanged()
	{
	}
}
