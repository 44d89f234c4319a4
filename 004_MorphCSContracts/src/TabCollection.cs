/*
 * Keeps the tabs of one Module, keyed by tab name. Every insertion goes through InsertItem, which
 * rejects a duplicate name and attaches the tab to the collection's Module. Tabs added by the
 * constructors and by Clone go through that same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts
{
  public class TabCollection : XmlPersistableKeyedCollection<string,Tab>
  {
    public TabCollection(Module module)
    {
      Module = module;
    }

    public TabCollection(Module module, IEnumerable<Tab> tabs)
      : this(module)
    {
      foreach (var tab in tabs)
      {
        Add(tab);
      }
    }

    private Module module;
    public Module Module
    {
      get { return module; }
      set { module = value; }
    }

    public IEnumerable<string> Names
    {
      get { return this.Select(t => t.Name); }
    }

    protected override string ElementName
    {
      get { return "Tabs"; }
    }

    protected override string GetKeyForItem(Tab item)
    {
      return item.Name;
    }

    /// <summary>
    /// Call this when renaming a tab so that the key stored for it follows the new name.
    /// </summary>
    public void ChangeKey(Tab item, string newKey)
    {
      ChangeItemKey(item, newKey);
    }

    protected override void InsertItem(int index, Tab item)
    {
      // Checking names as insertion happens keeps them unique. A clash throws, and the tab is not
      // added.
      if (KeyExists(item.Name))
        throw new Exception("A sheet with such name already exists!");

      if (Module != null)
        item.Module = Module;

      base.InsertItem(index, item);
    }

    public void ReadReferences()
    {
      foreach (var tab in this)
      {
        tab.ReadReferences();
      }
    }

    #region Cloning

    public TabCollection Clone(Module module)
    {
      // Each cloned tab is inserted through InsertItem, so it takes the given module when that
      // module is non-null.
      return new TabCollection(module, this.Select(t => t.Clone()));
    }

    #endregion
  }
}
