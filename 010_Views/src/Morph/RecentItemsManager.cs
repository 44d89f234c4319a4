/*
 * Keeps a most-recent-first list of strings, capped at a maximum count, and mirrors it into any
 * number of WPF menu item collections. The list is read once from a ListSetting property on a
 * configuration object, found by reflection on the property name. Each change to the list is
 * written back to that property as a new ListSetting. Lookups ignore case, so one entry can't
 * appear twice in different casings. After a change the menus are rebuilt, the list is saved and
 * ItemsChanged is raised, in that order; Move does not rebuild the menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;



namespace Morph
{
   internal class RecentItemsManager
   {
      public List<string> RecentItems { get; private set; } = new List<string>();

      /// <summary>
      /// Fields are assigned before ReadItems and BuildMenu run, because both depend on _maxCount
      /// and _menus.
      /// </summary>
      public RecentItemsManager(object configurationObject, string propertyName, ItemCollection menuItems = null, int maxCount = 10)
      {
         _configurationObject = configurationObject;
         _propertyName = propertyName;
         _menus = new List<ItemCollection>();
         if (menuItems != null)
            _menus.Add(menuItems);

         _maxCount = maxCount;

         ReadItems();
         BuildMenu();
      }

      public void Add(string item)
      {
         var index = RecentItems.Select(o => o.ToLower()).ToList().IndexOf(item.ToLower());
         // This early exit also skips saving and the ItemsChanged event.
         if (index == 0)
            // no change; the item is already in the first position
            return;

         // Example with a maximum of 3: [a,b,c] plus "B" finds index 1 and becomes [B,a,c], taking
         // the new casing; [a,b,c] plus "d" becomes [d,a,b,c], then the last entry is dropped to
         // give [d,a,b].
         if (index > 0)
            RecentItems.RemoveAt(index);
         RecentItems.Insert(0, item);
         if (RecentItems.Count > _maxCount)
            RecentItems.RemoveAt(RecentItems.Count - 1);

         BuildMenu();
         SaveItems();
         OnItemsChanged(EventArgs.Empty);
      }

      public void Move(string item, int newIndex)
      {
         var index = RecentItems.Select(b => b.ToLower()).ToList().IndexOf(item.ToLower());
         if (index >= 0)
            RecentItems.RemoveAt(index);
         // newIndex counts positions after the removal, so [a,b,c] moved "a" to 2 gives [b,c,a].
         // An item that isn't found is inserted anyway, and an index past the end throws from
         // List.Insert.
         RecentItems.Insert(newIndex, item);
         SaveItems();
         OnItemsChanged(EventArgs.Empty);
      }

      public void Remove(string item)
      {
         var index = RecentItems.Select(o => o.ToLower()).ToList().IndexOf(item.ToLower());
         if (index < 0)
            // no such item 
            return;

         RecentItems.RemoveAt(index);
         BuildMenu();
         SaveItems();
         OnItemsChanged(EventArgs.Empty);
      }

      public void Rename(string oldItem, string newItem)
      {
         // This check is case-sensitive, so a rename that only changes casing still goes ahead and
         // replaces the entry in place.
         if (oldItem == newItem)
            return;

         var index = RecentItems.Select(o => o.ToLower()).ToList().IndexOf(oldItem.ToLower());
         if (index < 0)
            // no such item 
            return;

         RecentItems.RemoveAt(index);
         RecentItems.Insert(index, newItem);
         BuildMenu();
         SaveItems();
         OnItemsChanged(EventArgs.Empty);
      }

      public bool HasItems
      {
         get { return !CollectionUtil.IsListNullOrEmpty(RecentItems); }
      }

      private void ReadItems()
      {
         var items = ReflectionUtil.GetPropertyValue<ListSetting>(_configurationObject, _propertyName);
         if (items == null)
            return;

         // Items rejected by ValidateItem are skipped, and reading stops once the maximum count of
         // valid items is reached.
         foreach (var item in items.GetItems())
         {
            if (ValidateItem(item))
            {
               RecentItems.Add(item);
               if (RecentItems.Count == _maxCount)
                  return;
            }
         }
      }

      private void SaveItems()
      {
         ReflectionUtil.SetPropertyValue(_configurationObject, _propertyName, new ListSetting(_propertyName, RecentItems));
      }

      /// <summary>
      /// Subclasses can override this to filter out stored entries at load time; here every entry
      /// is accepted.
      /// </summary>
      protected virtual bool ValidateItem(string item)
      {
         return true;
      }

      private void BuildMenu()
      {
         if (CollectionUtil.IsListNullOrEmpty(_menus))
            return;

         foreach (var menuItemCollection in _menus)
         {
            // Each collection is cleared and refilled in full, so menu items never keep stale
            // entries.
            menuItemCollection.Clear();

            if (!CollectionUtil.IsListNullOrEmpty(RecentItems))
            {
               foreach (var item in RecentItems)
               {
                  // The item text is also stored as the tag, which menuItem_Click reads back to
                  // report which entry was clicked.
                  var mi = ControlFactory.CreateMenuItem(item, menuItem_Click, item, null, null);
                  menuItemCollection.Add(mi);
               }
            }
            else
            {
               // An empty list shows a single disabled placeholder instead of an empty menu.
               var mi = ControlFactory.CreateMenuItem(Localizer.Localize("No Items"), null, null, null, null);
               mi.IsEnabled = false;
               menuItemCollection.Add(mi);
            }
         }
      }

      private void menuItem_Click(object sender, RoutedEventArgs e)
      {
         var menuItem = (MenuItem)sender;
         OnMenuClick(new ObjectEventArgs<Tuple<MenuItem, string>>(
            new Tuple<MenuItem, string>(menuItem, menuItem.Tag.ToString())));
      }

      public void AddMenu(ItemCollection menuItems)
      {
         _menus.Add(menuItems);
         BuildMenu();
      }

      public void RemoveMenu(ItemCollection menuItems)
      {
         // The collection keeps the menu items it already holds; it just stops receiving updates.
         _menus.Remove(menuItems);
      }

      public event ObjectEventHandler<Tuple<MenuItem, string>> MenuClick;
      public event EventHandler ItemsChanged;

      protected virtual void OnMenuClick(ObjectEventArgs<Tuple<MenuItem, string>> e)
      {
         MenuClick?.Invoke(this, e);
      }

      protected virtual void OnItemsChanged(EventArgs e)
      {
         ItemsChanged?.Invoke(this, e);
      }

      private readonly object _configurationObject;
      private readonly int _maxCount;
      private readonly List<ItemCollection> _menus;
      private readonly string _propertyName = string.Empty;
   }
}
