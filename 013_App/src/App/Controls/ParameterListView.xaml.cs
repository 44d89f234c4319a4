/*
 * Edits a JobParameterList of typed name/value items, bound as ItemsHost's ItemsSource. A menu
 * built once in the constructor adds new items of four kinds: text or number, file path, folder
 * path and date. Items are removed through a delete button or a delete request event.
 * ValidateItemNames rejects blank names and then duplicates. It calls the caller's callback first
 * and focuses the offending name box, so the caller can bring the right view forward.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

namespace App.Controls
{
    /// &lt;summary>
    /// Lists typed name/value items and offers a menu to add items of a given kind.
    /// &lt;/summary>
    internal sealed partial class ParameterListView : UserControl
    {
        public ParameterListView()
        {
            InitializeComponent();
            AddMenuItems(ListLayout.ItemsList.Items);
        }

        private void ItemDeleteRequested(object sender, ObjectEventArgs<NameValueSetting> e)
        {
            GetItems().Remove(e.Object);
        }

        public JobParameterList GetItems()
        {
            // Returns whatever list SetItems last bound; before that, ItemsSource is unset and the
            // cast yields null.
            return (JobParameterList)ItemsHost.ItemsSource;
        }

        public void SetItems(JobParameterList items)
        {
            // Clearing first forces the item containers to be rebuilt even when the same list
            // instance is passed again.
            ItemsHost.ItemsSource = null;
            ItemsHost.ItemsSource = items;
        }

        private Control FindNameTextBox(string name)
        {
            // First throws if no item has the name. With duplicates it returns the first match,
            // which is the box that gets focus.
            TypedNameValueSetting item = GetItems().First(i => i.Name == name) as TypedNameValueSetting;
            return WpfUtil.FindItemControl<ActionTextBox>(ItemsHost, item, ResourceStrings.aau(-1182732033), false);
        }

        public bool ValidateItemNames(Action onInvalid)
        {
            // Until item containers exist, the name text boxes cannot be found or focused, so
            // validation reports success.
            if (ItemsHost.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return true;
            }
            foreach (NameValueSetting item in GetItems())
            {
                // Whitespace-only names such as "  " count as blank.
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    onInvalid?.Invoke();
                    Morph.Util.ControlsUtil.FocusItemControl(ItemsHost, item, ResourceStrings.aau(-1182732033));
                    MessageDialogs.ShowError(Localize(ResourceStrings.aau(-1182731932)), this);
                    return false;
                }
            }
            // Duplicates are checked only after every name is non-blank.
            if (!DuplicateNameValidator.ValidateNames(GetItems().Select(i => i.Name), FindNameTextBox, ResourceStrings.aau(-1182731955), ResourceStrings.aau(-1182743577), onInvalid))
            {
                return false;
            }
            return true;
        }

        private string Localize(string key)
        {
            return Localizer.Localize(this, key);
        }

        private void AddItem(ValueKind kind)
        {
            try
            {
                // Any exception from creating or adding the item is shown in a dialog instead of
                // propagating.
                TypedNameValueSetting item = new TypedNameValueSetting(kind);
                GetItems().Add(item);
                WpfUtil.ScrollToItem(ItemsHost, item);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowException(ex, null, null);
            }
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            // The button's Tag carries the item it deletes.
            GetItems().Remove((TypedNameValueSetting)button.Tag);
        }

        private void AddMenuItems(ItemCollection items)
        {
            AddMenuItem(items, Localizer.Localize(ResourceStrings.aau(-1182732083)), ValueKind.TextOrNumber);
            AddMenuItem(items, Localizer.Localize(ResourceStrings.aau(-1182728416)), ValueKind.FilePath);
            AddMenuItem(items, Localizer.Localize(ResourceStrings.aau(-1182728400)), ValueKind.FolderPath);
            AddMenuItem(items, Localizer.Localize(ResourceStrings.aau(-1182728446)), ValueKind.Date);
        }

        private void AddMenuItem(ItemCollection items, string text, ValueKind kind)
        {
            IconMenuItem menuItem = ControlFactory.CreateAppIconMenuItem(text, GetTypeIcon(kind), null, kind, AddMenuItemClick);
            menuItem.Template = (ControlTemplate)FindResource(ResourceStrings.aau(-1182728433));
            items.Add(menuItem);
        }

        private void AddMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The Tag holds the ValueKind passed to CreateAppIconMenuItem in AddMenuItem.
            ValueKind kind = (ValueKind)((MenuItem)sender).Tag;
            AddItem(kind);
        }

        public static ImageSource GetTypeIcon(ValueKind kind)
        {
            if (kind == ValueKind.TextOrNumber)
            {
                return IconLoader.Load(ResourceStrings.aau(-1182728342));
            }
            // Both path kinds share one icon; any kind not handled here gets no icon.
            if (kind == ValueKind.FolderPath || kind == ValueKind.FilePath)
            {
                return IconLoader.Load(ResourceStrings.aau(-1182728376));
            }
            if (kind == ValueKind.Date)
            {
                return IconLoader.Load(ResourceStrings.aau(-1182728286));
            }
            return null;
        }
    }
}
