/*
 * Holds a named attribute and a collection of such attributes, both readable from and writable to
 * XML. Each attribute is saved as an element that carries only its name attribute. The collection
 * serializes its items under the element name it supplies and exposes their names as a lazy
 * sequence.
 */
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	public class MicrosoftDataverseAttribute : IXmlPersistable
	{
		private string _attributeName = string.Empty;

		public MicrosoftDataverseAttribute() { }

		public MicrosoftDataverseAttribute(string attributeName, string salesforceAttributeName)
		{
			this.AttributeName = attributeName;
		}

		public string AttributeName
        {
			get { return _attributeName; }
            set { _attributeName = value; }
        }

		public void Read(XElement data) {
			this.AttributeName = XmlUtil.GetXAttributeValue(data, Strings.NAME, true, false);
		}

		public virtual XElement Save(string name) {
			return new XElement(name,
				XmlUtil.CreateAttribute(Strings.NAME, this.AttributeName)
			);
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public MicrosoftDataverseAttribute Clone() {
			// A member-wise copy is enough because the only field is a string, which cannot be
			// changed in place.
			return (MicrosoftDataverseAttribute) this.MemberwiseClone();
		}

		public override string ToString()
		{
			// A null name prints as empty text.
			return AttributeName ?? string.Empty;
		}
	}
		
		
	public class MicrosoftDataverseAttributeCollection : XmlPersistableCollection<MicrosoftDataverseAttribute>
	{
		public MicrosoftDataverseAttributeCollection() { }

		public MicrosoftDataverseAttributeCollection(IEnumerable<MicrosoftDataverseAttribute> items)
		{
			this.AddRange(items);
		}

		public IEnumerable<string> AttributeNames
		{
			// Evaluated lazily, so each enumeration reflects the collection's current items.
			get { return this.Select(nm => nm.AttributeName); }
		}

		protected override string ElementName => Strings.SALESFORCE_ATTRIBUTE;

		public MicrosoftDataverseAttributeCollection Clone()
		{
			// Each item is cloned so the copy shares no attribute objects with this collection.
			return new MicrosoftDataverseAttributeCollection(this.Select(at => at.Clone()));
		}
	}
}
