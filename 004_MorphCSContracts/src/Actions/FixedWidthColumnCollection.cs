/*
 * Holds a list of fixed-width columns and raises each column's PropertyChanged as the collection's
 * own event, so a single subscriber on the collection hears every name or width change. InsertItem
 * hooks each column up, and RemoveItem and SetItems unhook them. Clone builds a new collection
 * from cloned columns, which start with no subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class FixedWidthColumnCollection : XmlPersistableCollection<FixedWidthColumn>, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _propertyChanged;

        public FixedWidthColumnCollection() { }

        public FixedWidthColumnCollection(IEnumerable<FixedWidthColumn> items)
        {
            AddRange(items);
        }

        protected override string ElementName
        {
            get { return "FixedWidthColumn"; }
        }

        public IEnumerable<string> Names
        {
            // This is a deferred Select, so the names are read from the columns each time the
            // result is enumerated, not when this property is called.
            get { return this.Select(x => x.Name); }
        }

        public void ShouldSaveNames(bool value)
        {
            // This applies only to the columns present now; columns added later keep their own
            // flag.
            foreach (var item in Items)
            {
                item.ShouldSaveName = value;
            }
        }

        public void SetItems(IEnumerable<FixedWidthColumn> items)
        {
            // Handlers are removed explicitly before Clear so that the old columns stop forwarding
            // their changes to this collection.
            foreach (var item in Items)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            Clear();
            AddRange(items);
        }

        public FixedWidthColumnCollection Clone()
        {
            return new FixedWidthColumnCollection(this.Select(x => x.Clone()));
        }

        protected override void InsertItem(int index, FixedWidthColumn item)
        {
            // Subscribing here links every inserted column to the collection's own event.
            item.PropertyChanged += ItemPropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before base.RemoveItem runs, while the index still points at it.
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.RemoveItem(index);
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The column's event args are passed on unchanged, but the sender becomes the
            // collection, so listeners learn which property changed but not which column.
            OnPropertyChanged(e);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler old = _propertyChanged, latest;
                do
                {
                    latest = old;
                    PropertyChangedEventHandler tmp = (PropertyChangedEventHandler)Delegate.Combine(latest, value);
                    old = Interlocked.CompareExchange(ref _propertyChanged, tmp, latest);
                }
                while (old != latest);
            }
            remove
            {
                PropertyChangedEventHandler old = _propertyChanged, latest;
                do
                {
                    latest = old;
                    PropertyChangedEventHandler tmp = (PropertyChangedEventHandler)Delegate.Remove(latest, value);
                    old = Interlocked.CompareExchange(ref _propertyChanged, tmp, latest);
                }
                while (old != latest);
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            _propertyChanged?.Invoke(this, e);
        }
    }
}
