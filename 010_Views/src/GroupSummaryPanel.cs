/*
 * Builds a tooltip popup that summarizes a group: a name line, an optional note, and a horizontal
 * strip holding two count panels, each an icon followed by a number, for the group's tables and
 * for its actions. The constructor creates the whole element tree once and keeps references to the
 * parts that change. ApplyGroup then fills those parts for one group and shows or hides them.
 * UpdateGroup hands that same work to ShowAfterDelay. SetCount relies on the layout that
 * CreateCountPanel builds, taking the first TextBlock child as the count.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Views;
using Group = Morph.CSContracts.Group;

#endregion

//---CLASS---------------------------------------------------------------------------

/// <summary>
/// GroupSummaryPanel
/// </summary>
internal sealed class GroupSummaryPanel : TooltipPopup
{
	//---FIELDS-----------------------------------------------------------------------
	private readonly TextBlock    groupNameTextBlock;
	private readonly NoteLinkView groupNoteTextBlock;
	private readonly StackPanel   summaryStackPanel;
	/// <summary>
	/// Both count panels come from CreateCountPanel, which is what lets SetCount locate their
	/// number text.
	/// </summary>
	private readonly StackPanel   dataTablesCountStackPanel;
	private readonly StackPanel   actionsCountStackPanel;

	//---CONSTRUCTORS-----------------------------------------------------------------
	public GroupSummaryPanel()
	{
		// This is the outer vertical stack, and its children are added in display order: name,
		// then note, then the summary strip.
		var stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null,
		                                                 (Brush)FindResource("morph.brushes.background.normal"),
		                                                 HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

		// Wraps the stack in a border, which becomes the popup's content.
		Child = ControlFactory.CreateBorder(stackPanel, "morph.brushes.background.normal",
		                                    ResourceStrings.ResolveString(548411319), null, null, null, null);
		
		groupNameTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(10), HorizontalAlignment.Stretch,
		                                                    VerticalAlignment.Center, true, false, false, null, null);
		stackPanel.Children.Add(groupNameTextBlock);

		// Has no top margin because the name text above already carries a margin of 10 on every
		// side.
		groupNoteTextBlock = new NoteLinkView { Margin = new Thickness(10, 0, 10, 10) };
		stackPanel.Children.Add(groupNoteTextBlock);

		// A horizontal strip with its own highlight background; ApplyGroup hides it when the group
		// has neither tables nor actions.
		summaryStackPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null,
		                                                    (Brush) FindResource("morph.backgrounds.highlitedButtons.background.normal"),
		                                                    HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
		stackPanel.Children.Add(summaryStackPanel);

		// The resolved resource string is passed as an image name and loaded as this panel's icon.
		dataTablesCountStackPanel = CreateCountPanel(ResourceStrings.ResolveString(548436450));
		summaryStackPanel.Children.Add(dataTablesCountStackPanel);

		actionsCountStackPanel = CreateCountPanel(ResourceStrings.ResolveString(548436363));
		summaryStackPanel.Children.Add(actionsCountStackPanel);
	}

	//---METHODS----------------------------------------------------------------------
	public void ApplyGroup(Group group)
	{
		// A null group leaves the panel showing whatever the previous call set.
		if (group == null)
			return;

		groupNameTextBlock.Text = string.Format(Localizer.Localize(ResourceStrings.ResolveString(548436403)), group.Name);

		groupNoteTextBlock.Note = group.Note;
		// The note view is visible only when the group has a non-empty note.
		WpfUtil.SetVisibility(!string.IsNullOrEmpty(group.Note), new UIElement[] { groupNoteTextBlock });

		// A zero count hides its panel without clearing the number, so a hidden panel may still
		// hold an earlier group's count. For example, 3 tables and 0 actions shows only the tables
		// panel, reading "3".
		var isShowSummaryItem = group.Tables.Count > 0;
		if (isShowSummaryItem)
		{
			SetCount(dataTablesCountStackPanel, group.Tables.Count);
		}
		WpfUtil.SetVisibility(isShowSummaryItem, new UIElement[] { dataTablesCountStackPanel });

		var isShowActionsCountItem = group.Actions.Count > 0;
		if (isShowActionsCountItem)
		{
			SetCount(actionsCountStackPanel, group.Actions.Count);
		}
		WpfUtil.SetVisibility(isShowActionsCountItem, new UIElement[] { actionsCountStackPanel });

		// The strip itself is hidden only when both counts are zero, so no empty highlighted band
		// is left behind.
		WpfUtil.SetVisibility(isShowSummaryItem || isShowActionsCountItem, new UIElement[]                                     { summaryStackPanel });
	}

	public void UpdateGroup(Group group)
	{
		if (group == null)
			return;

		// The group is captured in a closure, and ApplyGroup runs whenever ShowAfterDelay invokes
		// that closure.
		ShowAfterDelay(() => ApplyGroup(group));
	}

	//---HELPERS----------------------------------------------------------------------
	/// <summary>
	/// Create Count Panel
	/// </summary>
	/// <param name="imageName">The image name.</param>
	/// <returns></returns>
	public static StackPanel CreateCountPanel(string imageName)
	{
		// The image is added first and the count TextBlock second, and SetCount depends on that
		// order.
		var stackPanel = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null,
		                                                 HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

		stackPanel.Children.Add(ControlFactory.CreateImage(ResourceLoader.GetImage(imageName), 16, 16,
		                                                   new Thickness(10, 3, 0, 3), HorizontalAlignment.Left,
		                                                   VerticalAlignment.Center, null));

		// Starts with no text; SetCount writes the number into it later.
		var textBlock = ControlFactory.CreateTextBlock(null, new Thickness(5, 3, 5, 3), HorizontalAlignment.Stretch,
		                                               VerticalAlignment.Center, false, false, false, null, null);
		stackPanel.Children.Add(textBlock);

		return stackPanel;
	}

	/// <summary>
	/// Set Count
	/// </summary>
	/// <param name="summaryItemStackPanel">The summary stack panel.</param>
	/// <param name="itemCount">The item count.</param>
	public static void SetCount(StackPanel summaryItemStackPanel, int itemCount)
	{
		// First() throws if the panel holds no TextBlock, so the panel passed in must come from
		// CreateCountPanel.
		var countTextBlock = summaryItemStackPanel.Children.OfType<TextBlock>().First();
		countTextBlock.Text = itemCount.ToString();
	}
}
