using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The members of the WPF utility that the desktop views call beside the tree searches (WPF: compiled by the
    /// desktop project, not by the core one).
    /// </summary>
    public partial class WpfUtil
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>Shows the elements when <paramref name="visible"/> is true, collapses them otherwise.</summary>
        public static void SetVisibility(bool visible, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                if (element != null)
                    element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>Removes the given elements from the collection (a title bar takes its buttons out while it edits); null elements are skipped.</summary>
        public static void RemoveControls(UIElementCollection children, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                if (element != null)
                    children.Remove(element);
            }
        }

        public static void EnableControls(bool enable, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                if (element != null)
                    element.IsEnabled = enable;
            }
        }

        /// <summary>Places the element in the given cell of the grid (the first when none is given) and adds it to the grid's children;
        /// row -1 is the grid's last row (the callers add a row with AddGridRow, then fill it with row -1).</summary>
        public static UIElement AddToGrid(UIElement element, Grid grid, int column = 0, int row = 0, int columnSpan = 1, int rowSpan = 1)
        {
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row == -1 ? Math.Max(0, grid.RowDefinitions.Count - 1) : row);
            Grid.SetColumnSpan(element, columnSpan);
            Grid.SetRowSpan(element, rowSpan);
            grid.Children.Add(element);
            return element;
        }

        public static void AddGridColumns(Grid grid, params GridLength[] widths)
        {
            foreach (GridLength width in widths)
                AddGridColumn(grid, width);
        }

        public static System.Windows.Controls.ColumnDefinition AddGridColumn(Grid grid, GridLength width)
        {
            var column = new System.Windows.Controls.ColumnDefinition { Width = width };
            grid.ColumnDefinitions.Add(column);
            return column;
        }

        public static void AddGridRows(Grid grid, params GridLength[] heights)
        {
            foreach (GridLength height in heights)
                AddGridRow(grid, height);
        }

        /// <summary>Adds a row of automatic height.</summary>
        public static System.Windows.Controls.RowDefinition AddGridRow(Grid grid)
        {
            return AddGridRow(grid, GridLength.Auto);
        }

        public static System.Windows.Controls.RowDefinition AddGridRow(Grid grid, GridLength height)
        {
            var row = new System.Windows.Controls.RowDefinition { Height = height };
            grid.RowDefinitions.Add(row);
            return row;
        }

        /// <summary>True when a dialog closed with a true result (OK); false when cancelled or closed without one.</summary>
        public static bool IsDialogResultTrue(bool? dialogResult)
        {
            return dialogResult == true;
        }

        /// <summary>Adds a row of the given height (automatic when none), or of the pixel height when one is given.</summary>
        public static System.Windows.Controls.RowDefinition AddGridRow(Grid grid, GridLength? height, double? pixelHeight)
        {
            return AddGridRow(grid, pixelHeight.HasValue ? new GridLength(pixelHeight.Value) : height ?? GridLength.Auto);
        }

        /// <summary>Adds a column of the given width (automatic when none), or of the pixel width when one is given.</summary>
        public static System.Windows.Controls.ColumnDefinition AddGridColumn(Grid grid, GridLength? width, double? pixelWidth)
        {
            return AddGridColumn(grid, pixelWidth.HasValue ? new GridLength(pixelWidth.Value) : width ?? GridLength.Auto);
        }

        /// <summary>
        /// Finds the control named <paramref name="controlName"/> (the first of its type when no name is given) inside the
        /// container that the items control generated for an item (<paramref name="isItem"/> true, the default) or for the
        /// item at an index (false).
        /// </summary>
        public static Control FindItemControl(ItemsControl itemsControl, object itemOrIndex, string controlName, bool isItem)
        {
            return FindItemControl<Control>(itemsControl, itemOrIndex, controlName, isItem);
        }

        public static T FindItemControl<T>(ItemsControl itemsControl, object itemOrIndex, string controlName = null, bool isItem = true) where T : DependencyObject
        {
            if (itemsControl == null)
                return null;
            DependencyObject container = !isItem && itemOrIndex is int index
                ? itemsControl.ItemContainerGenerator.ContainerFromIndex(index)
                : itemsControl.ItemContainerGenerator.ContainerFromItem(itemOrIndex);
            if (container == null)
                return null;
            if (container is FrameworkElement element)
                element.ApplyTemplate();
            foreach (T child in FindVisualChildren<T>(container))
            {
                if (controlName == null || ElementName(child) == controlName)
                    return child;
            }
            // A row or column definition stands in no visual tree: it is a logical child of the grid that holds it.
            foreach (FrameworkElement panel in FindVisualChildren<FrameworkElement>(container))
            {
                foreach (object logical in LogicalTreeHelper.GetChildren(panel))
                {
                    if (logical is T found && !(logical is Visual) && (controlName == null || ElementName(found) == controlName))
                        return found;
                }
            }
            return null;
        }

        private static string ElementName(DependencyObject element)
        {
            return element is FrameworkElement frameworkElement ? frameworkElement.Name : (element as FrameworkContentElement)?.Name;
        }

        public static T FindFirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return FindVisualChildren<T>(parent).FirstOrDefault();
        }

        /// <summary>Walks up the visual tree (the logical tree where there is no visual parent) to the first element of type T.</summary>
        public static T FindParentByType<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                DependencyObject parent = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current is T found)
                    return found;
            }
            return null;
        }

        public static bool IsDesignMode()
        {
            return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public static FormattedText FormatText(string text, string fontName, double fontSize, bool bold, Brush brush)
        {
            var typeface = new Typeface(new FontFamily(fontName), FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, 1.0);
        }

        /// <summary>Text in the typeface (bold when <paramref name="bold"/>), one line, unbounded.</summary>
        public static FormattedText FormatText(string text, Typeface typeface, double fontSize, bool bold, Brush brush)
        {
            var face = new Typeface(typeface.FontFamily, typeface.Style, bold ? FontWeights.Bold : typeface.Weight, typeface.Stretch);
            return new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, fontSize, brush, 1.0);
        }

        public static void SetToolTip(object toolTip, params FrameworkElement[] elements)
        {
            foreach (FrameworkElement element in elements)
            {
                if (element != null)
                    element.ToolTip = toolTip;
            }
        }

        public static double ActualHeightWithMargins(FrameworkElement element)
        {
            return element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
        }

        /// <summary>Lets the dispatcher render the element now.</summary>
        public static void Refresh(UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        /// <summary>Processes the pending dispatcher work of the current thread.</summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        /// <summary>Doubles the underscores, so that a label shows the text as it is instead of taking "_" as an access key.</summary>
        public static string RemoveMnemonic(string text)
        {
            return text?.Replace("_", "__");
        }

        public static string GetApplicationProductName()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
        }

        /// <summary>False also when the clipboard cannot be read (another program holds it).</summary>
        public static bool ClipboardContainsText()
        {
            try
            {
                return Clipboard.ContainsText();
            }
            catch (COMException)
            {
                return false;
            }
        }

        public static void RefreshItemsControl(ItemsControl itemsControl)
        {
            itemsControl.Items.Refresh();
        }

        public static void RemoveWindowMinimizeButton(Window window)
        {
            ChangeWindowStyle(window, WS_MINIMIZEBOX);
        }

        public static void RemoveWindowMaximizeButton(Window window)
        {
            ChangeWindowStyle(window, WS_MAXIMIZEBOX);
        }

        public static void RemoveWindowCloseButton(Window window)
        {
            ChangeWindowStyle(window, WS_SYSMENU);
        }

        /// <summary>Clears the style bits on the window's handle, once it has one.</summary>
        private static void ChangeWindowStyle(Window window, int clearBits)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                window.SourceInitialized += (sender, args) => ChangeWindowStyle(window, clearBits);
                return;
            }
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~clearBits);
        }

        /// <summary>Centres the window over its owner (over the screen's work area when it has none).</summary>
        public static void CenterOwner(Window window)
        {
            Window owner = window.Owner;
            double width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
            double height = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
            Rect area = owner != null
                ? new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight)
                : SystemParameters.WorkArea;
            window.Left = area.Left + (area.Width - width) / 2;
            window.Top = area.Top + (area.Height - height) / 2;
        }

        /// <summary>True when the centres of both windows lie on the same monitor (or a window is missing).</summary>
        public static bool AreWindowsOnSameMonitor(Window first, Window second)
        {
            if (first == null || second == null)
                return true;
            return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(first).Handle).DeviceName
                == System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(second).Handle).DeviceName;
        }
            /// <summary>Groups the items of the control by the value of the named property.</summary>
        public static void AddGroupingToItemsControl(ItemsControl itemsControl, string propertyName)
        {
            itemsControl.Items.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription(propertyName));
        }

        public static void RemoveGroupingsFromItemsControl(ItemsControl itemsControl)
        {
            itemsControl.Items.GroupDescriptions.Clear();
        }

        /// <summary>
        /// The element under the point (relative to <paramref name="reference"/>): the visual that the hit test
        /// meets, or the nearest element above it; null when the point hits nothing.
        /// </summary>
        public static UIElement ObjectFromPoint(Visual reference, Point point)
        {
            DependencyObject hit = VisualTreeHelper.HitTest(reference, point)?.VisualHit;
            while (hit != null && !(hit is UIElement))
                hit = VisualTreeHelper.GetParent(hit);
            return (UIElement)hit;
        }

        /// <summary>
        /// The bitmap as the bytes of a PNG file (lossless), as the report images keep it; null gives null.
        /// </summary>
        public static byte[] BitmapToByteArray(BitmapSource bitmap)
        {
            if (bitmap == null)
                return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new System.IO.MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>The image at the URI (a pack URI for the application's resources).</summary>
        public static ImageSource UriToImageSource(string uri)
        {
            return new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));
        }
            /// <summary>
        /// Text laid out in the typeface, limited to the given box and aligned; with <paramref name="trimWithEllipsis"/>
        /// the lines that do not fit end in an ellipsis.
        /// </summary>
        public static FormattedText FormatText(string text, Typeface typeface, double fontSize, bool bold, bool italic, double maxWidth, double maxHeight, TextAlignment alignment, Brush brush, bool trimWithEllipsis = false)
        {
            var face = new Typeface(typeface.FontFamily, italic ? FontStyles.Italic : typeface.Style, bold ? FontWeights.Bold : typeface.Weight, typeface.Stretch);
            var formatted = new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, fontSize, brush, 1.0)
            {
                TextAlignment = alignment,
            };
            if (maxWidth > 0)
                formatted.MaxTextWidth = maxWidth;
            if (maxHeight > 0)
                formatted.MaxTextHeight = maxHeight;
            if (trimWithEllipsis)
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            return formatted;
        }

        /// <summary>
        /// As above, in the typeface of the named font family (the chart legend and the column ruler pass its name).
        /// </summary>
        public static FormattedText FormatText(string text, string fontFamily, double fontSize, bool bold, bool italic, double maxWidth, double maxHeight, TextAlignment alignment, Brush brush, bool trimWithEllipsis = false) =>
            FormatText(text, new Typeface(fontFamily), fontSize, bold, italic, maxWidth, maxHeight, alignment, brush, trimWithEllipsis);

        /// <summary>
        /// A regular, left-aligned text in the font and brush, within the width and height (the chart ruler's labels).
        /// </summary>
        public static FormattedText FormatText(string text, string fontFamily, double fontSize, Brush brush, double maxWidth, double maxHeight, bool trimWithEllipsis) =>
            FormatText(text, fontFamily, fontSize, false, false, maxWidth, maxHeight, TextAlignment.Left, brush, trimWithEllipsis);

        /// <summary>True when the text, set in the font, is no wider than <paramref name="maxWidth"/>.</summary>
        public static bool DoesTextFit(string text, double maxWidth, FontFamily fontFamily, double fontSize, Brush foreground)
        {
            return MeasureText(text, fontFamily, fontSize, foreground) <= maxWidth;
        }

        /// <summary>
        /// The path as it is when it fits in <paramref name="maxWidth"/>; otherwise its middle is replaced with "..."
        /// (the root and the file name kept as long as possible) until it fits.
        /// </summary>
        public static string GetTrimmedPath(string path, double maxWidth, FontFamily fontFamily, double fontSize, Brush foreground)
        {
            if (string.IsNullOrEmpty(path) || DoesTextFit(path, maxWidth, fontFamily, fontSize, foreground))
                return path;
            const string ellipsis = "...";
            int keepStart = path.Length / 2;
            int keepEnd = path.Length - keepStart;
            while (keepStart + keepEnd > 0)
            {
                if (keepStart >= keepEnd && keepStart > 0)
                    keepStart--;
                else
                    keepEnd--;
                string trimmed = path.Substring(0, keepStart) + ellipsis + path.Substring(path.Length - keepEnd);
                if (DoesTextFit(trimmed, maxWidth, fontFamily, fontSize, foreground))
                    return trimmed;
            }
            return ellipsis;
        }

        private static double MeasureText(string text, FontFamily fontFamily, double fontSize, Brush foreground)
        {
            var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground, 1.0).WidthIncludingTrailingWhitespace;
        }

        /// <summary>The width of the text set in the font (bold or regular), trailing blanks included.</summary>
        public static double MeasureTextWidth(string text, string fontFamilyName, double fontSize, bool bold)
        {
            var typeface = new Typeface(new FontFamily(fontFamilyName), FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;
        }

        /// <summary>The height of one line of text in the font.</summary>
        public static double CalculateTextLineHeight(FontFamily fontFamily, double fontSize)
        {
            var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            return new FormattedText("Ag", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, 1.0).Height;
        }

        public static double CalculateTextLineHeight(string fontFamilyName, double fontSize)
        {
            return CalculateTextLineHeight(new FontFamily(fontFamilyName), fontSize);
        }

        /// <summary>A brush of the colour the string names ("#RRGGBB", "#AARRGGBB" or a colour name).</summary>
        public static SolidColorBrush BrushFromString(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        /// <summary>The first visual descendant of type T with the given name; null when there is none.</summary>
        public static T FindElementByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            return FindVisualChildren<T>(parent).FirstOrDefault(element => element.Name == name);
        }

        /// <summary>The height the element asks for when laid out in the given width.</summary>
        public static double GetElementDesiredHeight(FrameworkElement element, double width)
        {
            element.Measure(new Size(Math.Max(0, width), double.PositiveInfinity));
            return element.DesiredSize.Height;
        }

        public static void AddControls(UIElementCollection collection, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
                collection.Add(element);
        }

        /// <summary>Sorts the items by the property; a null direction removes the sorting.</summary>
        public static void SortItemsControl(ItemsControl itemsControl, string propertyName, System.ComponentModel.ListSortDirection? direction)
        {
            itemsControl.Items.SortDescriptions.Clear();
            if (direction.HasValue)
                itemsControl.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(propertyName, direction.Value));
        }

        /// <summary>Places the element in the middle of the canvas, along either axis or both.</summary>
        public static void CenterElementOnCanvas(FrameworkElement element, Canvas canvas, bool horizontally, bool vertically)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = element.DesiredSize;
            if (horizontally)
                Canvas.SetLeft(element, Math.Max(0, (canvas.ActualWidth - size.Width) / 2));
            if (vertically)
                Canvas.SetTop(element, Math.Max(0, (canvas.ActualHeight - size.Height) / 2));
        }

        /// <summary>Scrolls the item's container into view.</summary>
        public static void ScrollToItem(ItemsControl itemsControl, object item)
        {
            if (item == null)
                return;
            if (itemsControl is ListBox listBox)
            {
                listBox.ScrollIntoView(item);
                return;
            }
            (itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement)?.BringIntoView();
        }

        /// <summary>Moves the keyboard focus to the container of the item (a ListView is a ListBox).</summary>
        public static void FocusListBoxItem(ListBox listBox, object item)
        {
            if (item == null)
                return;
            listBox.ScrollIntoView(item);
            listBox.UpdateLayout();
            (listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem)?.Focus();
        }

        public static void FocusListViewItem(ListView listView, object item)
        {
            FocusListBoxItem(listView, item);
        }

        /// <summary>Moves the keyboard focus to the container of the selected item.</summary>
        public static void FocusSelectedItem(System.Windows.Controls.Primitives.Selector selector)
        {
            if (selector.SelectedItem == null)
                return;
            (selector.ItemContainerGenerator.ContainerFromItem(selector.SelectedItem) as UIElement)?.Focus();
        }

        private static Assembly ApplicationAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        public static Version GetApplicationVersion()
        {
            return ApplicationAssembly.GetName().Version;
        }

        public static string GetApplicationVersionString()
        {
            return GetApplicationVersion()?.ToString() ?? string.Empty;
        }

        public static string GetApplicationCopyright()
        {
            return ApplicationAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
        }

        /// <summary>The parameter value editor's list option text where a call passes a column (the call parameter list): the language text of its name (the name where none is known).</summary>
        public static string UseColumnAssignText => Morph.CSContracts.Localization.Localizer.Localize(nameof(UseColumnAssignText));
    }
}
