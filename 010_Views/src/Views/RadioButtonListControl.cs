/*
 * Shows a row of radio buttons in a wrap panel and exposes the checked one as SelectedIndex, a
 * dependency property that binds two-way by default. Items come from ItemsText (split on ';'),
 * SetItems or enum descriptions, and each rebuild clears the panel. A click stores the checked
 * position in SelectedIndex and raises SelectionChanged with the button text. Setting
 * SelectedIndex runs UpdateSelection through the property callback to check the matching button.
 * Loaded applies the selection again, because the property can be set before any buttons exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;

namespace Views
{

    internal sealed class RadioButtonListControl : UserControl
    {
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Listeners receive the selected item's text inside a ConnectorErrorEventArgs.
        /// </summary>
        protected void RaiseSelectionChanged(ConnectorErrorEventArgs args)
        {
            SelectionChanged?.Invoke(this, args);
        }
        protected void RaiseSelectionChangedWithText(string selectionName)
        {
            SelectionChanged?.Invoke(this, new ConnectorErrorEventArgs(selectionName));
        }

        /// <summary>
        /// Holds both buttons and separators; GetRadioButtons keeps only the RadioButton children,
        /// so separators never shift indexes.
        /// </summary>
        private readonly WrapPanel radSelectorWrapPanel = new WrapPanel() { Orientation = Orientation.Horizontal };

        public RadioButtonListControl()
        {
            Content = radSelectorWrapPanel;

            // Bindings can set SelectedIndex before items are added; this reapplies it once the
            // control is loaded.
            Loaded += (sender, args) => UpdateSelection(SelectedIndex);
        }

        /// <summary>
        /// The default is 0, so a fresh control selects the first button once items exist.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            ResourceStrings.Lookup(1419652970), typeof(int), typeof(RadioButtonListControl),
            new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          onSelectedIndexPropertyChanged));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Other members cast each button's Content to TextBlock, so buttons must be created here.
        /// FindResource throws if the template key is missing.
        /// </summary>
        public void AddRadioButton(string selectionName)
        {
            var radButton = new RadioButton()
            {
                Content = new TextBlock()
                {
                    Text = selectionName,
                    TextWrapping = TextWrapping.Wrap,
                },
                Margin = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Template = (ControlTemplate)FindResource(ResourceStrings.Lookup(1419652990))
            };

            // Setting SelectedIndex runs UpdateSelection through the callback, but by then
            // SelectedIndex already equals the new value, so no event fires there. The explicit
            // raise below then gives exactly one event per real change, e.g. a click moving the
            // selection from 0 to 2.
            radButton.Click += (sender, args) =>
            {
                int newIndex = GetCheckedIndex();
                if (SelectedIndex == newIndex) return;
                
                SelectedIndex = newIndex;
                var textBlock = (TextBlock)((RadioButton)sender).Content;
                RaiseSelectionChangedWithText(textBlock.Text);
            };

            radSelectorWrapPanel.Children.Add(radButton);
        }

        /// <summary>
        /// Separators are skipped by GetRadioButtons, so they affect layout only.
        /// </summary>
        public void AddSeparator()
        {
            var sep = new Separator()
            {
                Margin = new Thickness(5),
            };

            radSelectorWrapPanel.Children.Add(sep);
        }

        /// <summary>
        /// The getter joins the texts with a resource-string separator, while the setter always
        /// splits on ';'. A null or empty value leaves no buttons, and SelectedIndex is not reset.
        /// </summary>
        public string ItemsText
        {
            get { return string.Join(ResourceStrings.Lookup(1419663919), GetItemTexts()); }
            set
            {
                if (WpfUtil.IsDesignMode()) return;

                radSelectorWrapPanel.Children.Clear();

                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var selection in value.Split(new[] { ';' }))
                    {
                        AddRadioButton(selection);
                    }
                }
            }
        }

        /// <summary>
        /// Texts come in panel order and exclude separators.
        /// </summary>
        public string[] GetItemTexts()
        {
            return GetRadioButtons().Select(button => ((TextBlock)button.Content).Text).ToArray();
        }

        public void SetItems(string[] selections)
        {
            if (WpfUtil.IsDesignMode()) return;

            radSelectorWrapPanel.Children.Clear();

            if (!CollectionUtil.IsListNullOrEmpty(selections))
            {
                foreach (var selection in selections)
                {
                    AddRadioButton(selection);
                }
            }
        }

        /// <summary>
        /// An out-of-range index, such as -1 for no selection, returns an empty string.
        /// </summary>
        public string GetItemText(int index)
        {
            if (NumberUtil.IsBetween(index, 0, GetRadioButtons().Count - 1, true, true))
            {
                return ((TextBlock)GetRadioButtons()[index].Content).Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike GetItemText this does no range check; an index outside the buttons makes the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void SetItemText(int index, string setSelection)
        {
            ((TextBlock)GetRadioButtons()[index].Content).Text = setSelection;
        }

        /// <summary>
        /// Uses an exact Equals match and returns the first match, or -1 when there is none.
        /// </summary>
        public int IndexOfItem(string selection)
        {
            return Array.IndexOf(GetItemTexts(), selection);
        }

        /// <summary>
        /// Only the first button with matching text is renamed; the result tells whether one was
        /// found.
        /// </summary>
        public bool ReplaceItemText(string selection, string setSelection)
        {
            int index = IndexOfItem(selection);
            if (index >= 0)
            {
                SetItemText(index, setSelection);
                return true;
            }

            return false;
        }

        public List<RadioButton> GetRadioButtons()
        {
            return radSelectorWrapPanel.Children.OfType<RadioButton>().ToList();
        }

        public Orientation PanelOrientation
        {
            get { return radSelectorWrapPanel.Orientation; }
            set { radSelectorWrapPanel.Orientation = value; }
        }

        /// <summary>
        /// Falls back to the first button when the selection is out of range, and does nothing when
        /// there are no buttons.
        /// </summary>
        public void FocusSelected()
        {
            if (SelectedIndex > -1 && SelectedIndex < GetRadioButtons().Count)
            {
                // SelectedIndex is below the button count here.
                GetRadioButtons()[SelectedIndex].Focus();
            }
            else if (CollectionChecks.Any(GetRadioButtons()))
            {
                GetRadioButtons()[0].Focus();
            }
        }

        public void LoadEnumItems<T>()
        {
            SetItems(EnumUtil.GetEnumDescriptions<T>());
        }

        /// <summary>
        /// The enum's numeric value becomes the index, e.g. a value of 2 selects the third button.
        /// UpdateSelection is called directly because SetItems rebuilt the buttons, and the
        /// property callback does not run when SelectedIndex keeps its old value.
        /// </summary>
        public void SelectEnumValue<T>(T setSelection)
        {
            SetItems(EnumUtil.GetEnumDescriptions<T>());
            SelectedIndex = Convert.ToInt32(setSelection);

            UpdateSelection(SelectedIndex);
        }

        private static void onSelectedIndexPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            ((RadioButtonListControl)o).UpdateSelection((int)args.NewValue);
        }

        /// <summary>
        /// changed compares against the current property value, so calls from the property callback
        /// or Loaded raise no event. Only direct calls with a different index raise one.
        /// </summary>
        public void UpdateSelection(int newSelectedIndex)
        {
            if (WpfUtil.IsDesignMode()) return;

            var changed = SelectedIndex != newSelectedIndex;

            // Any negative index clears every button. An index at or beyond the button count
            // leaves the checks as they are.
            if (newSelectedIndex < 0)
            {
                GetRadioButtons().ForEach(button => button.IsChecked = false);
            }
            else if (GetRadioButtons().Count >= newSelectedIndex + 1)
            {
                var newSelectedButton = GetRadioButtons()[newSelectedIndex];
                if (newSelectedButton != null)
                {
                    // Every other button is unchecked explicitly before the target is checked.
                    GetRadioButtons().Except(new[] { newSelectedButton }).ToList().ForEach(button => button.IsChecked = false);
                    newSelectedButton.IsChecked = true;
                }
            }

            if (changed) RaiseSelectionChanged(new ConnectorErrorEventArgs(GetItemText(newSelectedIndex)));
        }

        public int GetCheckedIndex()
        {
            // SingleOrDefault throws InvalidOperationException if more than one button is checked;
            // with none checked the result is -1.
            var checkedButton = GetRadioButtons().SingleOrDefault(button => button.IsChecked == true);
            return checkedButton != null ?
                GetRadioButtons().IndexOf(checkedButton) :
                -1;
        }

        /// <summary>
        /// Copies the checked button back into SelectedIndex when focus leaves, so the bound
        /// property follows checks made without a click handler firing a change.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs args)
        {
            SelectedIndex = GetCheckedIndex();
            base.OnLostFocus(args);
        }
    }
}
