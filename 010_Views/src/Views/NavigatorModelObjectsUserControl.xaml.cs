/*
 * Builds a panel listing the tab's model objects, sorted by name, one grid row each. Column 0
 * holds a check box that adds the object to or removes it from reporting. Column 1 holds a button
 * that is enabled only while the object is reported. Clicking that button switches the run to the
 * object, or focuses the execute tab if it is already the run host. Both controls carry the
 * object's ReportObject as their Tag, which is how a check box finds its row's button. OnLoaded
 * rebuilds everything from scratch; with no model objects it shows an instruction label instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace Views
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal sealed class ReportPanel : ProjectPanelBase
    {
        /// <summary>
        /// Two columns: an auto-sized one for the check boxes and a star-sized one for the object
        /// buttons.
        /// </summary>
        private readonly Grid mainGrid;

        public ReportPanel()
        {
            mainGrid = new Grid { Margin = new Thickness(10, 10, 10, 0) };
            WpfUtil.AddGridColumns(mainGrid, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });

            // add our two scroll bars
            AutoScrollViewer scrollViewer = ControlFactory.CreateScrollViewer(mainGrid, false, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            this.Content = scrollViewer;
        }

        /// <summary>
        /// Must be set before OnLoaded runs, which reads its model and report objects.
        /// </summary>
        public Tab Tab { get; set; }

        public override void OnLoaded()
        {
            // Clearing children and rows first keeps repeated loads from stacking duplicate rows.
            mainGrid.Children.Clear();
            mainGrid.RowDefinitions.Clear();

            if (Tab.ModelObjects.Any())
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Header text in row 0, column 0, above the check boxes.
                WpfUtil.AddToGrid(new TextBlock
                {
                    Text = "Run As",
                    Margin = new Thickness(5),
                    HorizontalAlignment = HorizontalAlignment.Center
                }, mainGrid, 0, 0, 1, 1);

                foreach (ModelObject modelObject in Tab.ModelObjects.OrderBy(c => c.Name))
                {
                    // An object counts as reported only if a report entry refers to this same
                    // instance; an equal name is not enough.
                    bool isReported = Tab.ReportObjects.Any(c => c is ReportModelObject reportModelObject && ReferenceEquals(reportModelObject.ModelObject, modelObject));

                    mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // first, create the image buttom that will select who is executing.
                    IconTextItem selectItemButton = new IconTextItem
                    {
                        LabelText = modelObject.Name,
                        ToolTip = modelObject.Name,
                        Image = GetModelObjectImage(modelObject),
                        IconWidth = 24,
                        IconHeight = 24,
                        Margin = new Thickness(5, 2, 5, 2),
                        Padding = new Thickness(3),
                        Height = 35,
                        Tag = modelObject.ReportObject,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Center,
                        IsEnabled = isReported
                    };

                    // Compares the current run host with the button's report object by reference
                    // before deciding whether to switch.
                    selectItemButton.Click += (s, e) =>
                    {
                        ReportObject toRun = (ReportObject)((Button)s).Tag;
                        if (!ReferenceEquals(GetProjectHost().GetRunHost(), toRun))
                        {
                            GetProjectHost().GetRunContainer().TransferToRun(GetProjectHost().GetRunContainer().GetRunTarget(toRun));
                        }
                        else
                        {
                            GetPanelContext().FocusOnExecuteTabItem();
                        }
                    };
                    // Count - 1 is the row just added; for the third object there are 4 rows
                    // (header plus 3), so it goes in row 3.
                    WpfUtil.AddToGrid(selectItemButton, mainGrid,
                        1,
                        mainGrid.RowDefinitions.Count - 1,
                        1, 1);

                    // second, create the check box that will select whether and how this script will be reported on
                    CheckBox reportRunButton = new CheckBox
                    {
                        IsChecked = isReported,
                        Template = (ControlTemplate)FindResource("Smiley"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Tag = modelObject.ReportObject,
                        Margin = new Thickness(10, 0, 5, 0)
                    };
                    reportRunButton.Checked += (s, e) =>
                    {
                        ReportObject toReport = (ReportObject)((CheckBox)s).Tag;
                        GetProjectHost().AddItemToReport(toReport, null, false);
                        // Enables the matching button so the object can be run as soon as it is
                        // reported.
                        SelectButtonForReportObject(toReport).IsEnabled = true;
                    };
                    reportRunButton.Unchecked += (s, e) =>
                    {
                        ReportObject toReport = (ReportObject)((CheckBox)s).Tag;
                        GetProjectHost().RemoveItemFromReporting(toReport);
                        SelectButtonForReportObject(toReport).IsEnabled = false;
                    };

                    WpfUtil.AddToGrid(reportRunButton, mainGrid,
                        0,
                        mainGrid.RowDefinitions.Count - 1,
                        1, 1);
                }
            }
            else
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The instruction label spans both columns of the single row.
                WpfUtil.AddToGrid(ControlFactory.CreateInstructionLabel(GetInstructionText(), new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false), mainGrid,
                    0, mainGrid.RowDefinitions.Count - 1, 2, 1);
            }
        }

        public void SelectButtonsForModelObjectsIntoReporting()
        {
            // Only subscribes to Loaded, so the first object button gets focus each time the panel
            // is loaded afterwards.
            this.Loaded += (sender, e) =>
            {
                List<Button> items = GetItems();
                if (CollectionChecks.IsNotEmpty(items))
                {
                    items.First().Focus();
                }
            };
        }

        private List<Button> GetItems()
        {
            // Children keep insertion order, so the first item is the first object by name.
            return mainGrid.Children.OfType<Button>().Where(c => c.Tag is ReportObject).ToList();
        }

        private Button SelectButtonForReportObject(ReportObject reportObject)
        {
            ReportObject reportObjectToGet = reportObject;
            // Tag is typed object, so == here compares references.
            return mainGrid.Children.OfType<Button>().SingleOrDefault(c => c.Tag == reportObjectToGet);
        }

        private IEnumerable<ReportObject> AllReportModelObjects()
        {
            return Tab.ReportObjects.Where(c => c is ReportModelObject).OrderBy(c => c.DisplayName);
        }

        private ImageSource GetModelObjectImage(ModelObject modelObject)
        {
            // Picks the icon by exact runtime type name; any other type gets no image.
            string typeName = modelObject.GetType().Name;
            switch (typeName)
            {
                case "ModelObjectResult": return AppServices.GetSharedImage("Target.png");
                case "ModelObjectDataSource": return AppServices.GetSharedImage("DataSource.png");
                default: return null;
            }
        }

        private string GetInstructionText()
        {
            return "To select all data for processing, " + Environment.NewLine +
                "set the Result values with actions in your script." + Environment.NewLine + Environment.NewLine +
                "Select a box to have Atthis automatially generate a report after running your script.";
        }
    }
}
