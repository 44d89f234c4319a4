using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// The property changes an editor collects before it applies its values: each entry holds the edited object,
    /// the property and the old and new values, in the order they were added. The editors add an entry only for a
    /// value that differs (they compare first); the Add...IfChanged forms compare themselves. The forms without a
    /// target use the list's current target (given to the constructor or set later).
    /// </summary>
    public class PropertyChangeList : IEnumerable<ChangeItem>
    {
        private readonly List<ChangeItem> mItems = new List<ChangeItem>();

        public PropertyChangeList()
        {
        }

        /// <summary>A list whose entries without a target of their own belong to the given object.</summary>
        public PropertyChangeList(object target)
        {
            Target = target;
        }

        public PropertyChangeList(ChangeItem item)
        {
            Add(item);
        }

        /// <summary>The object the entries without a target of their own belong to.</summary>
        public object Target { get; set; }

        public int Count => mItems.Count;

        public IEnumerable<string> ChangedPropertyNames => mItems.Select(i => i.PropertyName);

        public void Add(ChangeItem item) => mItems.Add(item);

        public void Add(object target, string propertyName, object oldValue, object newValue) =>
            mItems.Add(new ChangeItem(target, propertyName, oldValue, newValue));

        public void Add(string propertyName, object oldValue, object newValue) =>
            Add(Target, propertyName, oldValue, newValue);

        /// <summary>Adds the change only when the values differ.</summary>
        public void AddIfChanged(object target, string propertyName, object oldValue, object newValue)
        {
            if (!Equals(oldValue, newValue))
            {
                Add(target, propertyName, oldValue, newValue);
            }
        }

        /// <summary>Adds the change only when the values differ.</summary>
        public void AddIfChanged(string propertyName, object oldValue, object newValue) =>
            AddIfChanged(Target, propertyName, oldValue, newValue);

        public bool HasChanges() => mItems.Count > 0;

        /// <summary>
        /// Undoes the recorded changes: each edited property gets its old value back, the last change first, so
        /// that a property changed twice ends at the value it had before the first change.
        /// </summary>
        public void Undo()
        {
            for (int i = mItems.Count - 1; i >= 0; i--)
            {
                mItems[i].ApplyOldValue();
            }
        }

        /// <summary>Applies the recorded changes again, in the order they were made.</summary>
        public void Redo()
        {
            foreach (ChangeItem item in mItems)
            {
                item.ApplyNewValue();
            }
        }

        public IEnumerator<ChangeItem> GetEnumerator() => mItems.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // The same calls under the names the editors use.

        public void AddChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        /// <summary>
        /// The property named by a member lambda (() => action.Mode): recorded under the member's name.
        /// </summary>
        public void AddChange<T>(System.Linq.Expressions.Expression<System.Func<T>> property, object oldValue, object newValue) =>
            Add(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name, oldValue, newValue);

        public void AddItem(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddPropertyChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddPropertyChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddProperty(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddStringPropertyChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddChangedProperty(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddCommandProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddItemChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddObjectChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddUpdatedItem(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Append(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AppendCommandDetailReductionStep(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AssignAndRecord(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Change(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void Changed(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void CommandChanged(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Edit(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Edit(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void Modify(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void NotifyPropertyChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void PropertyChanged(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void RecordChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void RecordChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void RecordMetadataChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void RecordPropertyChangeAction(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void RegisterChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void SendChangeMessage(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void SetChange(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void SetProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void SetTokenAttribute(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void SetUndoActionProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void TrackAdd(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        /// <summary>Adds the change only when the values differ.</summary>
        public void AddWhenChanging(string propertyName, object oldValue, object newValue) => AddIfChanged(propertyName, oldValue, newValue);

        /// <summary>Adds the change only when the values differ.</summary>
        public void TryAdd(string propertyName, object oldValue, object newValue) => AddIfChanged(propertyName, oldValue, newValue);

        public void agj(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void agk(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void hmw(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public bool AnyChanges() => HasChanges();

        public bool agl() => HasChanges();

        public bool hmx() => HasChanges();
    }
}
