/*
 * Keeps a list of strings in their original casing, together with a lowercase set used for
 * case-insensitive lookups. Both are loaded from a ListSetting property of the owner through
 * reflection, and a fresh ListSetting is written back after every add or remove. Handlers
 * registered with AddChangedHandler are told of each change.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Util;

/// <summary>
/// A list of strings that is stored in a settings property of its owner and compared without case.
/// </summary>
internal class PersistedStringSet {
    private readonly object _owner;
    private readonly string _propertyName = string.Empty;
    private readonly List<string> _items = new();
    public HashSet<string> LowerCaseItems = new();

    private event EventHandler Changed;

    public PersistedStringSet(object owner, string propertyName) {
        _owner = owner;
        _propertyName = propertyName;
        // Load runs from the constructor, so an override of IsItemAllowed runs before a derived
        // class's constructor body and cannot rely on fields that body sets.
        Load();
    }

    public List<string> GetItems() {
        return _items;
    }

    public void AddItem(string item) {
        // An item already present in any casing is ignored, with no save and no event.
        if (ContainsItem(item)) {
            return;
        }
        GetItems().Add(item);
        LowerCaseItems.Add(item.ToLower());
        Save();
        OnChanged(EventArgs.Empty);
    }

    public void RemoveItem(string item) {
        // Removal from the list and the lowercase set both ignore the casing of the given item.
        GetItems().RemoveAll(existing => existing.ToLower() == item.ToLower());
        LowerCaseItems.Remove(item.ToLower());
        // Saves and raises Changed even when no item matched.
        Save();
        OnChanged(EventArgs.Empty);
    }

    public bool ContainsItem(string item) {
        return LowerCaseItems.Contains(item.ToLower());
    }

    public bool HasItems() {
        return !CollectionUtil.IsListNullOrEmpty(GetItems());
    }

    private void Load() {
        ListSetting setting = ReflectionUtil.GetPropertyValue<ListSetting>(_owner, _propertyName);
        if (setting != null) {
            foreach (string item in setting.GetItems()) {
                // Loaded items are not deduplicated, so "Abc" and "abc" both enter the list but
                // share one set entry.
                if (IsItemAllowed(item)) {
                    GetItems().Add(item);
                    LowerCaseItems.Add(item.ToLower());
                }
            }
        }
    }

    private void Save() {
        ReflectionUtil.SetPropertyValue(_owner, _propertyName, new ListSetting(_propertyName, GetItems()));
    }

    protected virtual bool IsItemAllowed(string item) {
        return true;
    }

    public void AddChangedHandler(EventHandler handler) {
        Changed += handler;
    }

    public void RemoveChangedHandler(EventHandler handler) {
        Changed -= handler;
    }

    protected virtual void OnChanged(EventArgs e) {
        Changed?.Invoke(this, e);
    }
}
