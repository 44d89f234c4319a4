using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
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

        public static void EnableControls(bool enable, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                if (element != null)
                    element.IsEnabled = enable;
            }
        }

        /// <summary>Places the element in the given cell of the grid and adds it to the grid's children.</summary>
        public static UIElement AddToGrid(UIElement element, Grid grid, int column, int row, int columnSpan = 1, int rowSpan = 1)
        {
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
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

        /// <summary>
        /// Finds the control named <paramref name="controlName"/> inside the container that the items control
        /// generated for an item (<paramref name="isItem"/> true) or for the item at an index (false).
        /// </summary>
        public static Control FindItemControl(ItemsControl itemsControl, object itemOrIndex, string controlName, bool isItem)
        {
            return FindItemControl<Control>(itemsControl, itemOrIndex, controlName, isItem);
        }

        public static T FindItemControl<T>(ItemsControl itemsControl, object itemOrIndex, string controlName, bool isItem) where T : FrameworkElement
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
                if (child.Name == controlName)
                    return child;
            }
            return null;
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
    }
}
