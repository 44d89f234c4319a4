/*
 * Holds named values passed to a server task, each value a TypifiedText that can mention
 * parameters and columns. The collection persists under a "params" element, gathers the referenced
 * names from all entries, checks entry names for duplicates, and deep-copies on Clone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands {
    public class MorphServerTaskParameter : IXmlPersistable {
        public MorphServerTaskParameter() {
        }

        /// <summary>
        /// Sets only the text of the default Text-typed value; its type stays Text.
        /// </summary>
        public MorphServerTaskParameter(string name, string value) {
            this.Name = name;
            Value.Value = value;
        }
        
        string _Name = string.Empty;
        public string Name {
            get { return this._Name; }
            set { this._Name = value; }
        }

        TypifiedText _Value = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText Value {
            get { return this._Value; }
            set { this._Value = value; }
        }

        public void CollectColumnNames(List<string> names) {
            this.Value.CollectColumnNames(names);
        }

        public void CollectParameterNames(List<string> names) {
            this.Value.CollectParameterNames(names);
        }

        public void Read(XElement data) {
            this.Name = XmlUtil.GetXAttributeValue(data, "name");
            // Expects the value as a child "value" element, matching what Save writes.
            this.Value.Read(data.Element("value"));
        }

        public XElement Save(string name) {
            return new XElement(name, 
                XmlUtil.CreateAttribute("name", this.Name),
                this.Value.Save("value")
                );
        }

        /// <summary>
        /// Value is cloned rather than shared, so editing the copy's value leaves this parameter
        /// unchanged.
        /// </summary>
        public MorphServerTaskParameter Clone() {
            return new MorphServerTaskParameter() {
                Name = this.Name,
                Value = this.Value.Clone()
            };
        }
    }

    public class MorphServerTaskParameterCollection : XmlPersistableCollection<MorphServerTaskParameter> {
        public MorphServerTaskParameterCollection() {
        }

        public MorphServerTaskParameterCollection(IEnumerable<MorphServerTaskParameter> items) {
            this.AddRange(items);
        }
        
        /// <summary>
        /// Evaluated lazily, so it reflects the collection's contents at enumeration time, not when
        /// the property was read.
        /// </summary>
        public IEnumerable<string> Names {
            get { return this.Select(i => i.Name); }
        }
        
        protected override string ElementName {
            get { return "params"; }
        }

        public void CollectColumnNames(List<string> names) {
            foreach (var a in this) a.CollectColumnNames(names);
        }

        public void CollectParameterNames(List<string> names) {
            foreach (var a in this) a.CollectParameterNames(names);
        }

        /// <summary>
        /// Only name duplication is checked here; entry values are not validated.
        /// </summary>
        public void ValidateProperties(ErrorCollection res) {
            ValidationUtil.ValidateDuplicateNames(res, from a in this select a.Name, "Имена параметров", false);
        }

        public MorphServerTaskParameterCollection Clone() {
            return new MorphServerTaskParameterCollection(this.Select(a => a.Clone()));
        }
    }
}
