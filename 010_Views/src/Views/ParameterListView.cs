/*
 * Shows read-only name/value pairs as a scrollable vertical list of labels and text boxes. Each
 * load method stores its inputs and rebuilds every control, looking up an optional parameter
 * collection by name to choose each displayed value and whether the box is multi-line. LoadPairs
 * keeps any previously loaded parameter collection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class ParameterListView : UserControl
    {
        private readonly StackPanel panel;
        private KeyValuePair<string, string>[] Kvps;
        private ParameterCollection Params;

        public ParameterListView()
        {
            // The scroll viewer disables horizontal scrolling and shows vertical scrolling only
            // when needed.
            panel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
            Content = ControlFactory.CreateScrollViewer(panel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
        }

        private void Recreate()
        {
            // Each rebuild starts empty, so null or empty pairs leave a blank panel.
            panel.Children.Clear();

            if (CollectionUtil.IsEnumerableNullOrEmpty(Kvps))
            {
                return;
            }

            foreach (var kvp in Kvps)
            {
                // values are not always string; so we have to check for presence of Parameters collection first
                ParameterBase p = null;
                if (!CollectionUtil.IsListNullOrEmpty(Params))
                {
                    p = Params.FindByName(kvp.Key);
                }

                if (p == null)
                {
                    // Names missing from the collection get a plain text parameter named after the
                    // key.
                    p = new TextParameter(kvp.Key);
                }

                panel.Children.Add(ControlFactory.CreateTextBlock(kvp.Key, new Thickness(0, 5, 0, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null));

                // The text box shows the parameter's DisplayValue.
                var value = p == null ? kvp.Value : p.DisplayValue;

                // Multi-line text parameters get a box created with 72 and stretched vertically
                // instead of 24 and centered.
                if (p is TextParameter parameter && parameter.MultiLine)
                {
                    panel.Children.Add(ControlFactory.CreateTextBox(value, null, 72, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch, true, null));
                }
                else
                {
                    panel.Children.Add(ControlFactory.CreateTextBox(value, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, true));
                }
            }
        }

        public KeyValuePair<string, string>[] GetPairs()
        {
            return Kvps;
        }

        private void SetSource(KeyValuePair<string, string>[] value)
        {
            Kvps = value;
        }

        public bool HasPairs()
        {
            return !CollectionUtil.IsListNullOrEmpty(Kvps);
        }

        public ParameterCollection GetParameters()
        {
            return Params;
        }

        private void SetParameters(ParameterCollection value)
        {
            Params = value;
        }

        /// <summary>
        /// Both sources are stored before the rebuild, which reads them.
        /// </summary>
        public void LoadWithParameters(KeyValuePair<string, string>[] kvps, ParameterCollection ps)
        {
            SetSource(kvps);
            SetParameters(ps);
            Recreate();
        }

        public void LoadPairs(KeyValuePair<string, string>[] kvps)
        {
            SetSource(kvps);
            Recreate();
        }
    }
}
