using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary> Control that shows a bunch of buttons representing the pdf report objects, and reacts when those items are clicked.</summary>
    internal sealed class ReportPageView : ReportHostBase
    {
        /// <summary> <see cref="GetReportPage"/>. </summary>
        private ReportPage _Page;

        /// <summary> The panel that holds the buttons. </summary>
        private readonly StackPanel _HostingPanel;

        /// <summary> The button that creates an image. </summary>
        private DataConnectorButton _ImageButton;

        public ReportPageView()
        {
            // Vertical scrolling is automatic and horizontal scrolling disabled, so the buttons
            // wrap to the panel width instead of widening it.
            _HostingPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            var scroller = ControlFactory.CreateScrollPanel(_HostingPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            this.Content = scroller;
        }

        /// <summary> Use this page to render buttons.</summary>
        public ReportPage GetReportPage()
        {
            return _Page;
        }

        /// <summary> <see cref="GetReportPage"/> </summary>
        public void SetReportPage(ReportPage value)
        {
            _Page = value;
        }

        /// <summary> Destroys the buttons and creates new ones. </summary>
        public override void Refresh()
        {
            // All children are removed, including the previous image button, before the new
            // buttons are created.
            _HostingPanel.Children.Clear();
            var reportObjects = GetReportObjects();
            // A null page gives null objects and is treated like an empty page, so the message is
            // shown.
            if (Morph.CSContracts.Util.CollectionUtil.IsEnumerableNullOrEmpty(reportObjects))
            {
                //Show a message when there are no report objects to show.
                var textBlock = ControlFactory.CreateTextBlock(GetAllHaveBeenConfiguredMessage(), new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
                _HostingPanel.Children.Add(textBlock);
            }
            else
            {
                //Create all the buttons.
                foreach (var reportObject in reportObjects)
                {
                    // Each button carries its report object as Tag, which the click handler and
                    // the focus lookup depend on.
                    var button = ControlFactory.CreateButton(reportObject.DisplayName, ImageCache.GetImage(reportObject.GetType().Name), null, 35, 24, 24, new Thickness(5, 2, 5, 2), new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, Orientation.Horizontal, reportObject, OnReportObjectButtonClick);
                    button.ToolTip = GetTooltipText(reportObject);
                    _HostingPanel.Children.Add(button);
                }
            }

            //Always present this button.
            _ImageButton = ControlFactory.CreateButton(GetCreateImageButtonText(), ResourceImages.GetImage("insertimage24.png"), null, null, 16, 16, new Thickness(0, 10, 5, 0), new Thickness(10, 3, 10, 3), HorizontalAlignment.Center, VerticalAlignment.Center, "createimage", Orientation.Horizontal, null, OnCreateImageButtonClick);
            _ImageButton.DynamicButtonPanelSpacingAdjustment = 3;
            _HostingPanel.Children.Add(_ImageButton);
        }

        /// <summary> Sets the focus to the first report object button, or to the image button if there is none. </summary>
        public override void SetInitialFocus()
        {
            // Focus is set only once the control is loaded, because a button cannot take focus
            // before then.
            this.Loaded += PdfReportButtonPanel_Loaded;
        }

        #region private convenience methods
        /// <summary> Retrieves the buttons that represent report objects. </summary>
        private List<Button> GetButtonsContainingReportObjects()
        {
            return _HostingPanel.Children.OfType<Button>().Where(b => b.Tag is ReportObject).ToList();
        }

        /// <summary> Selects the clicked report object, or goes to its editor when it is already selected. </summary>
        private void OnReportObjectButtonClick(object sender, RoutedEventArgs e)
        {
            var reportObject = (ReportObject)((Button)sender).Tag;
            // A second click on the selected object goes to its editor instead of selecting it
            // again.
            if (GetReportSelection().GetSelected() == reportObject)
            {
                GetReportEditor().FocusEditor();
                return;
            }
            GetReportSelection().Select(reportObject);
        }

        /// <summary> Delegate for the image button. </summary>
        private void OnCreateImageButtonClick(object sender, RoutedEventArgs e)
        {
            CreateImage();
        }

        /// <summary> Enumerates <see cref="ReportObject"/>s to show buttons for. </summary>
        private IEnumerable<ReportObject> GetReportObjects()
        {
            if (GetReportPage() == null)
            {
                return null;
            }
            else
            {
                // Tables get no button, and the remaining objects are sorted by display name.
                return GetReportPage().ReportObjects.Where(b => !(b is ReportTable)).OrderBy(b => b.DisplayName);
            }
        }

        /// <summary> Starts creating an image. </summary>
        private void CreateImage()
        {
            GetReportEditor().AddImage();
        }

        /// <summary> Gets the tooltip text for the report object. </summary>
        private string GetTooltipText(ReportObject value)
        {
            if (value is ReportText reportText)
            {
                // Long text is cut to 500 characters so the tooltip stays readable.
                return reportText.Text.AbbreviateWithEllipsis(500);
            }
            else if (value is ReportTitle reportTitle)
            {
                return ActionImages.ResolveText(reportTitle.Text, value.Project);
            }
            else
            {
                return value.DisplayName;
            }
        }

        /// <summary> The text used to tell the user to create an image. </summary>
        private string GetCreateImageButtonText()
        {
            return GetDynamicUiText("createimagebuttontext");
        }

        /// <summary> The text shown when there are no report objects to show. </summary>
        private string GetAllHaveBeenConfiguredMessage()
        {
            return GetDynamicUiText("allitemsconfiguredtext");
        }

        /// <summary> Puts focus on the first button or on the image button. </summary>
        private void PdfReportButtonPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var buttons = GetButtonsContainingReportObjects();
            if (buttons.Count > 0)
            {
                buttons.First().Focus();
            }
            else
            {
                // This assumes Refresh has run, because the image button exists only after it has.
                _ImageButton.Focus();
            }
        }
        #endregion
    } // End of class
} // End of namespace
