/*
 * Represents one named, fixed-width column that is read from and saved to XML attributes, and
 * tells listeners when its name or width changes. Name and Width go through setters that check for
 * a change, so the constructor, Read and any caller raise PropertyChanged only when a value
 * actually changes. Save always writes Width, and writes Name only when ShouldSaveName is set.
 * Subscribers are kept in one delegate field that is updated without locks, and Clone returns a
 * memberwise copy with that field emptied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class FixedWidthColumn : IXmlPersistable, INotifyPropertyChanged
    {
        private int _width;
        private PropertyChangedEventHandler _propertyChanged;
        private string _name = string.Empty;
        private bool _shouldSaveName = true;

        public FixedWidthColumn()
        {
            Name = string.Empty;
            Width = 1;
        }

        /// <summary>
        /// Only Save looks at this flag; Read ignores it, so turning it off changes the written XML
        /// but not how elements are read.
        /// </summary>
        public bool ShouldSaveName { get { return _shouldSaveName; } set { _shouldSaveName = value; } }

        public string Name
        {
            get { return _name; }
            set
            {
                // An equal value returns early, so setting the same name twice raises
                // PropertyChanged only once.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                if (_width == value)
                {
                    return;
                }
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Both values go through the Name and Width setters, so a Read raises PropertyChanged for
        /// each attribute that differs from the current value.
        /// </summary>
        public void Read(XElement data)
        {
            Name = XmlUtil.GetXAttributeValue(data, "Name", true, false);
            Width = XmlUtil.GetXAttributeIntValue(data, "Width", 0);
        }

        public XElement Save(string name)
        {
            var ret = new XElement(name, XmlUtil.CreateAttribute("Width", Width));
            if (ShouldSaveName)
            {
                ret.Add(XmlUtil.CreateAttribute("Name", Name));
            }
            return ret;
        }

        public FixedWidthColumn Clone()
        {
            // MemberwiseClone also copies the handler field, so it is cleared and the copy
            // starts with no subscribers.
            var copy = (FixedWidthColumn)MemberwiseClone();
            copy._propertyChanged = null;
            return copy;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // This subscribes without a lock: it combines the new handler with the last
                // delegate it saw and swaps the result in only if the field still holds that
                // delegate. If another thread changed the field in the meantime, it retries with
                // the newer value, so no subscription is lost.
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
                // This uses the same compare-and-retry loop as add, with Delegate.Remove in place
                // of Combine.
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

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null-conditional call reads the field once, so an unsubscribe on another thread
            // between the check and the call cannot cause a call on null.
            _propertyChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
