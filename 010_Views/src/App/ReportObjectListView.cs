/*
 * Shows one group's report objects as a vertical, scrollable list of buttons, leaving out
 * ReportModelObject entries and sorting the rest by display name. Refresh rebuilds the panel from
 * the group given to SetGroup, so the group must be set first. The list ends with an edit button
 * that opens the group edit form. Clicking an object button selects that object through the
 * designer's cut point provider, or clears the selection if it is already selected. After
 * HookLoaded, loading the control focuses the first object button, or the edit button when there
 * are none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.CSContracts.Windows;

namespace App
{
	internal sealed class ReportObjectListView : ParameterDialog
	{
		/// <summary>
		/// Refresh clears and refills this panel, so any children added elsewhere are lost on the
		/// next refresh.
		/// </summary>
		private readonly StackPanel scrollPanel;

		private ActionButton editButton;

		private Group group;
		#region Constructors

		public ReportObjectListView()
		{
			scrollPanel = ScrollFactory.StackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0), null);
			var scrollViewer = ScrollFactory.ScrollViewer(scrollPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
			Content = scrollViewer;
		}

		#endregion

		#region Public Methods and Operators

		public Group GetGroup()
		{
			return group;
		}

		public void SetGroup(Group value)
		{
			group = value;
		}

		/// <summary>
		/// Class method to initialize this user control.
		/// </summary>
		public override void Refresh()
		{
			// Clearing first keeps repeated refreshes from stacking duplicate buttons.
			scrollPanel.Children.Clear();

			// ReportObjects is enumerated here and again by the loop, so the filter and sort run
			// twice over the group.
			if (ReportObjects().Any())
			{
				foreach (var reportObject in ReportObjects())
				{
					// Tag carries the report object so that ButtonClick and ReportObjectButtons
					// can recover it from the button.
					var button = new ActionButton
					{
						Text = reportObject.DisplayName,
						ToolTip = ReportObjectToolTip(reportObject),
						Image = IconResolver.ImageForReportObject(reportObject.GetType()),
						ImageHeight = 24,
						ImageWidth = 24,
						Margin = new Thickness(5, 3, 5, 0),
						Padding = new Thickness(3),
						Height = 35,
						Tag = reportObject,
						HorizontalAlignment = HorizontalAlignment.Stretch
					};

					button.Click += ButtonClick;

					scrollPanel.Children.Add(button);
				}
			}
			else
			{
				var noObjectsTextBlock = ScrollFactory.TextBlock(NoReportObjectsMessage(), new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
				scrollPanel.Children.Add(noObjectsTextBlock);
			}

            // The edit button is rebuilt on every refresh, so the field always refers to the one
            // now in the panel, which the Loaded handler may focus.
            editButton = new ActionButton
            {
                Text = ResourceStrings.Edit(),
                Image = AppServices.RetrieveImageFromAssembly("/MorphicSuite;component/Resources/Dark/Images/Glyphs/ic_fluent_edit_24_filled.png"),
                ImageHeight = 16,
                ImageWidth = 16,
                Margin = new Thickness(0, 10, 5, 0),
                CueTextAlignment = CueTextAlignment.Center,
                Padding = new Thickness(10, 3, 10, 3),
                Template = (ControlTemplate)FindResource("LinkStyleButton"),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
			editButton.Click += EditButtonClick;

            scrollPanel.Children.Add(editButton);
		}

        public void HookLoaded()
        {
            Loaded += GroupUserControl_Loaded;
        }

        #endregion

        #region Methods

        private List<Button> ReportObjectButtons()
        {
            // Only buttons tagged with a report object are returned, which leaves out the edit
            // button.
            return scrollPanel.Children.OfType<Button>().Where(e => e.Tag is ReportObject).ToList();
        }

		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			var reportObject = (ReportObject) ((Button) sender).Tag;

			// Clicking the object that is already selected toggles it off through the page instead
			// of selecting it again.
			if (ModelDesignerForm().CutPointProvider().SelectedReportObject() == reportObject)
			{
				ModelDesignerPage().UnSelectObject();
			}
			else
			{
				ModelDesignerForm().CutPointProvider().SelectReportObject(reportObject);
			}
		}

        private void EditButtonClick(object sender, RoutedEventArgs e)
        {
            OpenGroupEditForm();
        }

		private IEnumerable<ReportObject> ReportObjects()
		{
			// GetGroup must not return null here. For objects named "Zeta" and "Alpha", the
			// buttons appear as Alpha, then Zeta.
			return GetGroup().ReportObjects.Where(e => !(e is ReportModelObject)).OrderBy(e => e.DisplayName);
		}

		private void OpenGroupEditForm()
		{
			ModelDesignerPage().ShowGroupEditForm();
		}

		private string ReportObjectToolTip(ReportObject reportObject)
		{
			var toolTip = string.Empty;

			if (reportObject is ReportText)
			{
				toolTip = ((ReportText) reportObject).Text.AbbreviateWithEllipsis(500);
			}
			else if (reportObject is ReportTitle)
			{
				toolTip = EffectFactory.TrimReportTitle(((ReportTitle)reportObject).Text, reportObject.Group.Project);
			}
			else
			{
				// Objects other than texts and titles reuse their display name, which matches the
				// button text.
				toolTip = reportObject.DisplayName;
			}

			return toolTip;
		}

        private string NoReportObjectsMessage()
        {
            return ResourceStrings.ClickButtonToAddItemsToGroup();
        }

        private void GroupUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var buttons = ReportObjectButtons();

            if (buttons.Any())
            {
                buttons.First().Focus();
            }
            else
            {
                // This relies on Refresh having run before loading, because editButton is null
                // until then.
                editButton.Focus();
            }
        }
        #endregion
    }
}
