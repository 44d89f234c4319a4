/*
 * Keeps a list of integers stored as one child element, named by Name, whose text joins the
 * numbers with Separator. Read replaces the list contents from that element and Save writes it
 * back, skipping the element when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Configuration {
    public class IntListConfiguration {
        private string separator = dw.alr(14789946);
        private string name = string.Empty;
        private List<int> values = new List<int>();
        public IntListConfiguration(string name) {
            Name = name;
        }
        public string Separator {
            get {
                return separator;
            }
            set {
                separator = value;
            }
        }
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public List<int> Values {
            get {
                return values;
            }
            set {
                values = value;
            }
        }
        /// <summary>
        /// Replaces the list with a new instance rather than clearing it, unlike Read.
        /// </summary>
        public void Clear() {
            Values = new List<int>();
        }
        /// <summary>
        /// The getter returns a copy. The setter copies the array and treats null as an empty list.
        /// </summary>
        public int[] Array {
            get {
                return Values.ToArray();
            }
            set {
                Values = ((value != null) ? new List<int>(value) : new List<int>());
            }
        }
        /// <summary>
        /// Clears the existing list in place, so references obtained from Values see the change. If
        /// Separator were ',', the text "4,,7" would yield 4 and 7, because empty pieces are
        /// dropped. Convert.ToInt32 throws on a piece that is not an integer, leaving the numbers
        /// read so far.
        /// </summary>
        public void Read(XElement data) {
            Values.Clear();
            string xelementValue = XmlUtil.GetXElementValue(data, this.Name, string.Empty);
            if (!string.IsNullOrEmpty(xelementValue)) {
                string[] array = xelementValue.Split(new string[]
                {
                    Separator
                }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < array.Length; i++) {
                    Values.Add(Convert.ToInt32(array[i]));
                }
            }
        }
        public void Save(XElement data) {
            if (CollectionUtil.IsListNullOrEmpty(Values)) {
                return;
            }
            string value = string.Join(Separator, Values.Select(r => r.ToString()));
            data.Add(new XElement(Name, value));
        }
    }
}
