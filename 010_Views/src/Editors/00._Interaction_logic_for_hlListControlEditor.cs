/*
 * Builds a scrolling, single-column list of buttons, one per report on the current tab, followed
 * by an "Output" button that adds a new report. RefreshView rebuilds the whole grid from the tab's
 * reports each time it runs. SetTab must be called before RefreshView, because the report query
 * reads the tab. RefreshView must also run before Loaded fires, since the Loaded handler that
 * SubscribeLoaded attaches falls back to the Output button, which RefreshView creates. Clicking a
 * report button either returns to the page head or switches the report view to that report.
 */
namespace Editors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Util;
    using Morph.CSContracts;
    using Morph.CSContracts.Reporting;

    internal sealed class ReportListPanel : DialogBase
    {
        /// <summary>
        /// Holds one row per report button, then the no-reports note, then the Output button.
        /// RefreshView clears and refills it each time.
        /// </summary>
        private Grid _grid;
        /// <summary>
        /// The "Output" button. It is recreated on every RefreshView and is the focus fallback when
        /// no report buttons exist.
        /// </summary>
        private SpaceSelectButton _header;
        /// <summary>
        /// The tab whose reports are listed. It stays null until SetTab is called.
        /// </summary>
        private Tab _tab;

        public ReportListPanel()
        {

            var dp = new DockPanel
            {
                LastChildFill = true,
                Focusable = false
            };

            this.Content = dp;

            this._grid = new Grid()
            {
                Margin = new Thickness(10, 10, 10, 0)
            };

            this._grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });


            // Vertical scrolling only, so buttons stretch to the panel width and long lists scroll
            // instead of widening the grid.
            var s = new ScrollHost()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Focusable = false,
                Content = _grid
            };

            dp.Children.Add(s);
        }

        public Tab GetTab()
        {
            return this._tab;
        }

        public void SetTab(Tab value)
        {
            this._tab = value;
        }

        /// <summary>
        /// Rebuilds the list from scratch. It removes every child and row, adds one auto-height row
        /// per report (or one row for the empty note), and then adds a final row for the Output
        /// button. Each control goes into the row just added, which is RowDefinitions.Count - 1.
        /// </summary>
        public override void RefreshView()
        {
            this._grid.Children.Clear();
            this._grid.RowDefinitions.Clear();

            // _getReports is a deferred query, so it is evaluated twice here: once for Any and
            // once for the loop.
            if (_getReports().Any())
            {
                // We have reports!
                foreach (var r in _getReports())
                {
                    this._grid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = GridLength.Auto
                    });

                    // Tag carries the report itself. GetLinkButtons relies on a non-null Tag to
                    // tell report buttons from the Output button, and OnLinkButtonClick reads the
                    // report back from it.
                    SpaceSelectButton _btn = new SpaceSelectButton()
                    {
                        Caption = r.DisplayName,
                        ToolTip = this._getReportText(r),
                        Image = ImageLookup.SuggestReportImage(r.GetType()),
                        ImageHeight = 24,
                        ImageWidth = 24,
                        Margin = new Thickness(5, 3, 5, 0),
                        Padding = new Thickness(3),
                        Height = 35,
                        Tag = r,
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };

                    _btn.Click += this.OnLinkButtonClick;

                    WpfUtil.AddToGrid(_btn, this._grid, 1, this._grid.RowDefinitions.Count - 1, 1, 1);
                }
            }
            else
            {
                // There are no reports 
                this._grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = GridLength.Auto
                });

                // Notes the absence of reports.
                WpfUtil.AddToGrid(new TextBlock
                                       {
                                           Margin = new Thickness(10, 10, 10, 5),
                                           Text = _getReportNoNavigationTextFirstLine(),
                                           TextWrapping = TextWrapping.Wrap
                                       },
                                   this._grid, 
                                   0, 
                                   this._grid.RowDefinitions.Count - 1,
                                   1,
                                   1);
            }

            // Add in a new report button 
            this._grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            // A new Output button is created on each refresh, so the click handler below is
            // attached to a fresh instance and is not stacked on an old one.
            this._header = new SpaceSelectButton()
                              {
                                  Caption = "Output", 
                                  Image = AppActions.LoadImage(ResourceStrings.Get(-272419751)), 
                                  ImageHeight = 12,
                                  ImageWidth = 12,
                                  Margin = new Thickness(0, 10, 5, 0),
                                  ShadowDepth = 3,
                                  Padding = new Thickness(10, 3, 10, 3),
                                  Template = (ControlTemplate) FindResource("LeftAlignedSmallButton"),
                                  HorizontalAlignment = HorizontalAlignment.Center
                              };

            this._header.Click += this.OnOutputButtonClick;

            WpfUtil.AddToGrid(this._header, this._grid, 0, this._grid.RowDefinitions.Count - 1, 1, 1);
        }

        public void SubscribeLoaded()
        {        
            // When the panel loads, focus moves to the first report button in grid order, which is
            // alphabetical by display name. If there are none, focus goes to the Output button.
            this.Loaded += delegate
                           {
                               var _fbtns = this.GetLinkButtons();

                               if (ListHelper.IsSome(_fbtns))
                               {
                                   _fbtns.First().Focus();
                               }
                               else
                               {
                                   this._header.Focus();
                               }
                           };
        }

        private List<Button> GetLinkButtons()
        {
            // Only report buttons get a Tag, so this returns them in child order and leaves out
            // the untagged Output button.
            return this._grid.Children.OfType<Button>().Where(ctrl => (ctrl.Tag != null)).ToList();

        }

       

        #region Private

        /// <summary>
        /// If the clicked report is already the report view's current control, the view jumps to
        /// the page head. Otherwise it rebuilds the current control around that report.
        /// </summary>
        private void OnLinkButtonClick(object sender, RoutedEventArgs e)
        {
            var _report = (ReportObject) ((Button) sender).Tag;

            if (object.ReferenceEquals(this.Tab().ReportView().GetCurrentControl(), _report))
            {
                // jump to page head 
                this.Navigator().GotoPageHead();
            }
            else
            {
                // jump to selected page/report
                this.Tab().ReportView().RebuildCurrentControl(_report);
            }
        }

        private void OnOutputButtonClick(object sender, RoutedEventArgs e)
        {
            this._addReport();
        }

        private IEnumerable<ReportObject> _getReports()
        {
            // Keeps reports that support the basic output page, plus text and title reports,
            // sorted by DisplayName. Any other report kind is not listed.
            return this._tab.ReportObjects.Where(
                ro =>
                (ro is ISupportedByBasicOutputPage)
                ||
                (ro is ReportText)
                ||
                (ro is ReportTitle)
                ).OrderBy(ro => ro.DisplayName);
        }

        private void _addReport()
        {
            this.Navigator().AddReport();
        }

        // Offers an appropriate sniplet of a report's parts text)
        private string _getReportText(ReportObject report)
        {
            // Builds the tooltip. Text reports are cut to 500 characters with an ellipsis, titles
            // have their tokens replaced using the tab's project, and anything else shows its
            // display name.
            string result = String.Empty;

            if (report is ReportText)
            {
                const int charactersToUse = 500;
                result = StringUtil.AbbreviateWithEllipsis(((ReportText) report).Text, charactersToUse);
            }
            else if (report is ReportTitle)
            {
                result = ConversionHelper.TokenReplace(((ReportTitle) report).Text, report.Tab.Project);
            }
            else
            {
                result = report.DisplayName;
            }

            return result;
        }

        private string _getReportNoNavigationTextFirstLine()
        {
            return "No reports on page 1 -- click on";
        }
        #endregion
    }
}
