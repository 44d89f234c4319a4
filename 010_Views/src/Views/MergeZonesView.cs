/*
 * Lays out a diagram with three columns on one canvas: a left table, a wider result table in the
 * middle and a right table, each with a label above it and a dashed frame. Bars inside the columns
 * show the zones of a MergeSummary, and lines join them. The labels, the frames, the white border
 * and the fifteen zone bars are created once in the constructor and are afterwards only moved,
 * shown or emptied. Refresh draws the zones and then the connections; it runs on each size change
 * and on each new merge summary, but only once SetZoneWidth has set a positive left position.
 * Clicks on a label or a bar are passed on through the ObjectSelected event.
 */
namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Util;
    using Morph.DataServices;
    using static Morph.DataServices.Merging;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// Draws the zones of a merge and the connections between them.
    /// </summary>
    internal sealed class MergeZonesView : UserControl
    {
        private readonly AutoSizeCanvas canvas;
        private Dictionary<ConnectorKind, TextBlock> labels = new Dictionary<ConnectorKind, TextBlock>();
        private Dictionary<ConnectorKind, Rectangle> rectangles = new Dictionary<ConnectorKind, Rectangle>();
        /// <summary>
        /// Maps each zone kind to its bar. Every kind that MergeSummary.ToZoneKind returns while
        /// drawing must be one of the kinds created in CreateBars, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<ConnectorKind, ElementGroup> BarsByZone = new Dictionary<ConnectorKind, ElementGroup>();
        /// <summary>
        /// Holds the lines currently on the canvas, so that the next redraw can remove them first.
        /// </summary>
        private List<LineConnector> connectors = new List<LineConnector>();
        private MergeSummary mergeDefinition;
        /// <summary>
        /// The three x positions are set together by SetZoneWidth. While leftX is still 0, Refresh
        /// draws nothing.
        /// </summary>
        private double leftX;
        private double rightX;
        private double resultX;
        
        /// <summary>
        /// A white-filled box behind the result column. It is created after the frames, so it
        /// paints over the result frame's interior, while the frame's 2-pixel outer margin stays
        /// visible.
        /// </summary>
        private Border border;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public MergeZonesView()
        {
            // All shapes are positioned absolutely through Canvas.SetLeft and SetTop.
            canvas = new AutoSizeCanvas(){MeasureEnabled = false};
            base.Content = this.canvas;
            // Bars and table elements exist before the first SizeChanged, so Refresh can always
            // index them.
            this.CreateBars();
            this.CreateTableElements();
            base.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
        }
        
        /// <summary>
        /// The zone area starts at y = 70, below the labels, which are placed at y = 20 and are 45
        /// high.
        /// </summary>
        private double GetTop()
        {
            return 70;
        }
        
        private double GetZoneHeight()
        {
            // Leaves 30 pixels below the zones. For example, a canvas 500 high gives zones from y
            // = 70 to y = 470.
            return ((this.canvas.ActualHeight - 100));
        }
        
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Refresh();
        }
        
        public void SetMergeDefinition(MergeSummary definition)
        {
            // Redraws at once, provided SetZoneWidth has already been called with a positive
            // value.
            this.mergeDefinition = definition;
            this.Refresh();
        }
        
        /// <summary>
        /// Places the columns from the left edge. With left = 30, the left column covers 30 to 130,
        /// the result column starts at 280 (250 further) and covers 280 to 480, and the right
        /// column starts at 630 (350 further). Only the fields change here; nothing is redrawn
        /// until the next Refresh.
        /// </summary>
        public void SetZoneWidth(double left)
        {
            this.leftX = left;
            this.resultX = ((left + (100 + 150)));
            this.rightX = ((this.resultX + (200 + 150)));
        }
        
        public void Refresh()
        {
            // Both a summary and a positive left position are needed. Zones come before
            // connections because the connections look up the same bars.
            if (((this.mergeDefinition != null) 
                        && (this.leftX > 0)))
            {
                this.DrawZones();
                this.DrawConnections();
            }
        }
        
        private void DrawZones()
        {
            // The side labels are 100 wide and the result label is 200, matching the column widths
            // used below.
            this.PlaceLabel(this.GetLabels()[ConnectorKind.LeftTable], this.leftX, 20, 100);
            this.PlaceLabel(this.GetLabels()[ConnectorKind.RightTable], this.rightX, 20, 100);
            this.PlaceLabel(this.GetLabels()[ConnectorKind.ResultTable], this.resultX, 20, 200);
            this.PlaceRectangle(this.GetRectangles()[ConnectorKind.LeftTable], this.leftX, this.GetTop(), 100);
            this.PlaceRectangle(this.GetRectangles()[ConnectorKind.RightTable], this.rightX, this.GetTop(), 100);
            this.PlaceRectangle(this.GetRectangles()[ConnectorKind.ResultTable], this.resultX, this.GetTop(), 200);
            this.PlaceBorder(this.GetBorder(), this.resultX, this.GetTop(), 200);
            // Empties every bar before redrawing. Refresh runs on each resize, and without this
            // step the markers would pile up.
            this.ClearBars();
            for (int i = 0; (i <= (this.mergeDefinition.GetLeftTableZones().Length - 1)); i++)
            {
                // Left table zones are looked up with the left flag set to true, right table zones
                // with it set to false. The side they are drawn on comes from the x position passed in.
                this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetLeftTableZones()[i].ProjectionId, true)], this.mergeDefinition.GetLeftTableZones()[i], this.leftX);
            }
            for (int j = 0; (j <= (this.mergeDefinition.GetRightTableZones().Length - 1)); j++)
            {
                this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetRightTableZones()[j].ProjectionId, false)], this.mergeDefinition.GetRightTableZones()[j], this.rightX);
            }
            for (int k = 0; (k <= (this.mergeDefinition.GetResultTableZones().Length - 1)); k++)
            {
                // Result zones are split by projection id across the two 100-wide halves of the
                // result column. Id 10 is drawn twice, flagged left in the left half and flagged
                // right in the right half. Ids 11, 12 and 13 go only into the left half. All other
                // ids go into the right half, still with the left flag set.
                if ((this.mergeDefinition.GetResultTableZones()[k].ProjectionId == (ProjectionId)10))
                {
                    this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetResultTableZones()[k].ProjectionId, true)], this.mergeDefinition.GetResultTableZones()[k], this.resultX);
                    this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetResultTableZones()[k].ProjectionId, false)], this.mergeDefinition.GetResultTableZones()[k], (this.resultX + 100));
                }
                else if (HelperUtil.IsOneOf(this.mergeDefinition.GetResultTableZones()[k].ProjectionId, (ProjectionId)11, (ProjectionId)12, (ProjectionId)13))
                {
                    this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetResultTableZones()[k].ProjectionId, true)], this.mergeDefinition.GetResultTableZones()[k], this.resultX);
                }
                else
                {
                    this.DrawZoneDefinition(this.BarsByZone[MergeSummary.ToZoneKind(this.mergeDefinition.GetResultTableZones()[k].ProjectionId, true)], this.mergeDefinition.GetResultTableZones()[k], (this.resultX + 100));
                }
            }
        }
        
        /// <summary>
        /// Turns fractional positions into pixels along the zone height. With a height of 400, a
        /// zone with Start 0.25 and Length 0.5 gets a top of 70 + 100 = 170 and a height of 200.
        /// Despite their names, x0 and x1 are vertical positions.
        /// </summary>
        private void DrawZoneDefinition(ElementGroup bar, MergeZonesDefinition definition, double left)
        {
            // Visual zones become solid borders and grouping zones become dashed rectangles. Both
            // kinds are added to the same bar, so ClearBars removes both.
            if (definition.HasVisualZones())
            {
                for (int i = 0; (i <= (definition.VisualZones.Length - 1)); i++)
                {
                    double x0 = (this.GetTop() + (this.GetZoneHeight() * definition.VisualZones[i].Start));
                    double l = (this.GetZoneHeight() * definition.VisualZones[i].Length);
                    bar.AddBorder(this.canvas, left, x0, 100, l);
                }
            }
            if ((definition.GroupingZones.Length != 0))
            {
                for (int j = 0; (j <= (definition.GroupingZones.Length - 1)); j++)
                {
                    double x1 = (this.GetTop() + (this.GetZoneHeight() * definition.GroupingZones[j].Start));
                    double l = (this.GetZoneHeight() * definition.GroupingZones[j].Length);
                    bar.AddDashedRect(this.canvas, left, x1, 100, l);
                }
            }
        }
        
        /// <summary>
        /// The tag is cast with as, so a label whose Tag is not a ConnectorItem raises the event
        /// with a null item.
        /// </summary>
        private void OnLabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock label = ((TextBlock)(sender));
            this.RaiseObjectSelected((label.Tag as ConnectorItem));
        }
        
        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<ConnectorKind, TextBlock> GetLabels()
        {
            return this.labels;
        }
        
        private void SetLabels(System.Collections.Generic.Dictionary<ConnectorKind, System.Windows.Controls.TextBlock> value)
        {
            this.labels = value;
        }
        
        public Dictionary<ConnectorKind, Rectangle> GetRectangles()
        {
            return this.rectangles;
        }
        
        private void SetRectangles(System.Collections.Generic.Dictionary<ConnectorKind, System.Windows.Shapes.Rectangle> value)
        {
            this.rectangles = value;
        }
        
        public Border GetBorder()
        {
            return this.border;
        }

        private void SetBorder(Border value)
        {
            this.border = value;
        }
        
        private void CreateTableElements()
        {
            // Dictionary.Add throws on a duplicate key, so both dictionaries are emptied before
            // the three kinds are added again.
            this.GetLabels().Clear();
            this.GetRectangles().Clear();
            this.CreateLabel(ConnectorKind.LeftTable);
            this.CreateLabel(ConnectorKind.RightTable);
            this.CreateLabel(ConnectorKind.ResultTable);
            this.CreateRectangle(ConnectorKind.LeftTable);
            this.CreateRectangle(ConnectorKind.RightTable);
            this.CreateRectangle(ConnectorKind.ResultTable);
            this.SetBorder(this.CreateBorder());
        }
        
        private TextBlock CreateLabel(ConnectorKind kind)
        {
            // Labels start with empty text and hidden. Each one becomes visible only when
            // PlaceLabel positions it.
            TextBlock label = ControlFactory.CreateTextLabel(string.Empty, new Thickness(5), HorizontalAlignment.Center, VerticalAlignment.Center, true, true, false, null);
            label.Height = 45;
            label.TextAlignment = TextAlignment.Center;
            label.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnLabelMouseDown);
            this.canvas.Children.Add(label);
            WpfUtil.SetVisibility(false, label);
            this.GetLabels().Add(kind, label);
            return label;
        }
        
        private Rectangle CreateRectangle(ConnectorKind kind)
        {
            Rectangle rectangle = new Rectangle()
            {
                Stroke = Brushes.Gray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(){3, 3}
            }
            // The 3-on, 3-off dash makes the frame look different from the solid bars inside it.
            ;
            this.canvas.Children.Add(rectangle);
            WpfUtil.SetVisibility(false, rectangle);
            this.GetRectangles().Add(kind, rectangle);
            return rectangle;
        }
        
        private Border CreateBorder()
        {
            Border result = new Border(){Background = Brushes.White}
            ;
            this.canvas.Children.Add(result);
            WpfUtil.SetVisibility(false, result);
            return result;
        }
        
        /// <summary>
        /// Sets the width on each call, so one label can follow a column if SetZoneWidth changes.
        /// </summary>
        private void PlaceLabel(TextBlock label, double left, double top, double width)
        {
            label.Width = width;
            Canvas.SetLeft(label, left);
            Canvas.SetTop(label, top);
            WpfUtil.SetVisibility(true, label);
        }
        
        private void PlaceRectangle(Rectangle rectangle, double left, double top, double width)
        {
            // The dashed frame is 2 pixels larger on every side than the zone it surrounds, so
            // that it does not hide the edge of the bars inside it. Like labels and borders, it
            // is made visible here.
            rectangle.Height = (this.GetZoneHeight() + 4);
            rectangle.Width = (width + 4);
            Canvas.SetLeft(rectangle, (left - 2));
            Canvas.SetTop(rectangle, (top - 2));
            WpfUtil.SetVisibility(true, rectangle);
        }
        
        private void PlaceBorder(Border target, double left, double top, double width)
        {
            // Follows the current canvas height, so a resize also resizes the border through
            // Refresh.
            target.Height = this.GetZoneHeight();
            target.Width = width;
            Canvas.SetLeft(target, left);
            Canvas.SetTop(target, top);
            WpfUtil.SetVisibility(true, target);
        }
        
        /// <summary>
        /// Creates one bar per zone kind: seven for the side tables, two duplicate-duplicate kinds
        /// and six result kinds. Each bar is only a container at this point; its markers are added
        /// later by DrawZoneDefinition.
        /// </summary>
        private void CreateBars()
        {
            this.CreateBar(ConnectorKind.LeftDuplicateKeys);
            this.CreateBar(ConnectorKind.LeftUniqueKeys);
            this.CreateBar(ConnectorKind.LeftNotMatchedKeys);
            this.CreateBar(ConnectorKind.RightDuplicateKeys);
            this.CreateBar(ConnectorKind.RightUniqueKeys);
            this.CreateBar(ConnectorKind.RightNotMatchedKeys);
            this.CreateBar(ConnectorKind.RightMatchedIgnoredKeys);
            this.CreateBar(ConnectorKind.LeftDuplicateDuplicates);
            this.CreateBar(ConnectorKind.RightDuplicateDuplicates);
            this.CreateBar(ConnectorKind.ResultLeftDuplicateKeys);
            this.CreateBar(ConnectorKind.ResultLeftUniqueKeys);
            this.CreateBar(ConnectorKind.ResultRightDuplicateKeys);
            this.CreateBar(ConnectorKind.ResultRightUniqueKeys);
            this.CreateBar(ConnectorKind.ResultNotMatchedInLeft);
            this.CreateBar(ConnectorKind.ResultNotMatchedInRight);
        }
        
        private ElementGroup CreateBar(ConnectorKind kind)
        {
            ElementGroup bar = new ElementGroup(kind);
            // A click on any marker of a bar reports the bar's Tag through ObjectSelected.
            bar.AddMouseDownHandler(new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) => {
                            ElementGroup s = ((ElementGroup)(sender));
                            this.RaiseObjectSelected(s.Tag);
                        }));
            this.BarsByZone.Add(kind, bar);
            return bar;
        }
        
        private void ClearBars()
        {
            // Each marker is taken off the canvas, but the bar stays in BarsByZone for reuse.
            foreach (ElementGroup i in this.BarsByZone.Values)
            {
                i.ClearMarkers(this.canvas);
            }
        }
        
        public List<LineConnector> GetConnectors()
        {
            return this.connectors;
        }
        
        private void SetConnectors(System.Collections.Generic.List<LineConnector> value)
        {
            this.connectors = value;
        }
        
        /// <summary>
        /// Removes every line shape from the canvas before emptying the list. Clearing only the
        /// list would leave the old lines drawn.
        /// </summary>
        private void ClearConnectors()
        {
            foreach (LineConnector i in this.GetConnectors())
            {
                this.canvas.Children.Remove(i.GetLineShape());
            }
            this.GetConnectors().Clear();
        }
        
        private void DrawConnections()
        {
            this.ClearConnectors();
            // Left connections resolve both of their ends with the left flag and right connections
            // with the right flag.
            this.AddConnectors(this.mergeDefinition.GetLeftConnections(), true);
            this.AddConnectors(this.mergeDefinition.GetRightConnections(), false);
        }
        
        private ObjectEventHandler<ConnectorItem> objectSelected;
        
        /// <summary>
        /// Raised when the user clicks on a zone bar or a table label.
        /// </summary>
        public event ObjectEventHandler<ConnectorItem> ObjectSelected
        {
            // A lock-free update. The combined delegate is stored only if the field still holds
            // the value read; otherwise the loop rereads and tries again, so a concurrent
            // subscription is not lost.
            add
            {
                Morph.CSContracts.ObjectEventHandler<ConnectorItem> current = objectSelected;
                Morph.CSContracts.ObjectEventHandler<ConnectorItem> previous;
                do
                {
                    previous = current;
                    Morph.CSContracts.ObjectEventHandler<ConnectorItem> combined = (Morph.CSContracts.ObjectEventHandler<ConnectorItem>)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref objectSelected, combined, previous);
                }
                while ((object)current != previous);
            }
            // The same compare-and-retry loop as add, with Delegate.Remove.
            remove
            {
                Morph.CSContracts.ObjectEventHandler<ConnectorItem> current = objectSelected;
                Morph.CSContracts.ObjectEventHandler<ConnectorItem> previous;
                do
                {
                    previous = current;
                    Morph.CSContracts.ObjectEventHandler<ConnectorItem> combined = (Morph.CSContracts.ObjectEventHandler<ConnectorItem>)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref objectSelected, combined, previous);
                }
                while ((object)current != previous);
            }
        }
        
        private void RaiseObjectSelected(Morph.CSContracts.ObjectEventArgs<ConnectorItem> e)
        {
            // The event is raised only when at least one handler is subscribed.
            if ((objectSelected != null))
            {
                objectSelected(this, e);
            }
        }
        
        private void RaiseObjectSelected(ConnectorItem @object)
        {
            this.RaiseObjectSelected(new ObjectEventArgs<ConnectorItem>(@object));
        }
        
        private void AddConnectors(ZoneConnection[] connections, bool isLeft)
        {
            foreach (ZoneConnection i in connections)
            {
                // Both ends of a connection use the same side flag, so a line never joins a
                // left-flagged bar to a right-flagged one.
                ConnectorKind j = MergeSummary.ToZoneKind(i.StartId, isLeft);
                ConnectorKind k = MergeSummary.ToZoneKind(i.EndId, isLeft);
                ElementGroup l = this.BarsByZone[j];
                ElementGroup m = this.BarsByZone[k];
                LineConnector n = new LineConnector(l, m);
                // Receives the same top and zone height as the bars, so the line ends line up with
                // the zone positions that were drawn.
                n.UpdateLineGeometry(i.Start, i.End, this.GetTop(), this.GetZoneHeight());
                this.canvas.Children.Add(n.GetLineShape());
                this.GetConnectors().Add(n);
            }
        }
    }
}
