/*
 * Holds one header name with a typed value for a web request, plus a collection of such headers
 * that validates them, reads and saves them as XML, clones them, reports the parameter and column
 * names their values refer to, and writes a documentation table. Each header handles its own
 * validation and XML. The collection loops over its headers and then adds a duplicate-name check
 * across all of them. A separate comparer matches headers by name and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// Represents information about headers that need to manually be set on the webrequest.
	/// </summary>
	public class WebRequestHeader : IXmlPersistable
	{
		private string _header = string.Empty;
		/// <summary>
		/// Starts as a Text-typed value, so a new header always has a non-null Value and Read and
		/// ValidateProperties can call into it directly.
		/// </summary>
		private TypifiedText _value = new TypifiedText(TypifiedTextType.Text);

		public WebRequestHeader()
		{
		}

		public string Header
		{
			get
			{
				return _header;
			}
			set
			{
				_header = value;
			}
		}

		public TypifiedText Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, Header, "Header", false);
			Value.ValidateProperties(res, "Value", true, parameters, metaDataset);
		}

		public void Read(XElement data)
		{
			Header = XmlUtil.GetXAttributeValue(data, "Header", true, false);
			// Reads the same "Header" attribute and "Value" child element that Save writes, so a
			// saved header reads back with the same shape.
			Value.Read(data.Element("Value"));
		}

		public XElement Save(string name)
		{
			return new XElement(name,
				new XAttribute("Header", Header),
				Value.Save("Value"));
		}

		public WebRequestHeader Clone()
		{
			// Value is cloned so that edits to the copy's value do not reach the original header.
			return new WebRequestHeader() { Header = Header, Value = Value.Clone() };
		}

		/// <summary>
		/// Gets the display name / description of the header and value for use in error messages.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Returns empty only when both parts are missing.
				if(string.IsNullOrEmpty(Header) && Value == null)
					return string.Empty;

				// Missing parts fall back to "unnamed", e.g. Header "Accept" with an empty value
				// label gives "Accept:unnamed".
				string headerLabel = string.IsNullOrEmpty(Header) ? "unnamed" : Header;
				string valueLabel = Value.ToString(string.Empty, "Parameter", false, string.Empty);
				if(string.IsNullOrEmpty(valueLabel))
					valueLabel = "unnamed";
				return headerLabel + ":" + valueLabel;
			}
		}
	}

	public class WebRequestHeaderCollection : XmlPersistableCollection<WebRequestHeader>
	{
		public WebRequestHeaderCollection()
		{
		}

		/// <summary>
		/// Add a range of headers.
		/// </summary>
		/// <param name="items"></param>
		public WebRequestHeaderCollection(IEnumerable<WebRequestHeader> items)
		{
			AddRange(items);
		}

		protected override string ElementName
		{
			get { return "Header"; }
		}

		public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
		{
			foreach(WebRequestHeader header in this)
			{
				header.ValidateProperties(res, parameters, metaDataset);
			}

			// The names are lower-cased before the duplicate check, so two headers that differ
			// only in letter case are checked as the same name.
			ValidationUtil.ValidateDuplicateNames(res, this.HeadersInLowerCase, "Header", false);
		}

		public void CollectParameterNames(List<string> names)
		{
			// Only Parameter-typed values are collected, and their names are appended to the
			// caller's list without removing duplicates.
			foreach(WebRequestHeader header in this.Where(h => h.Value.Type == TypifiedTextType.Parameter))
			{
				names.Add(header.Value.Value);
			}
		}

		public void CollectColumnNames(List<string> names)
		{
			// Same as CollectParameterNames, but for FirstValue-typed values, whose text is
			// treated as a column name.
			foreach(WebRequestHeader header in this.Where(h => h.Value.Type == TypifiedTextType.FirstValue))
			{
				names.Add(header.Value.Value);
			}
		}

		/// <summary>
		/// Returns IEnumerable with each header in the collection in lower case.
		/// </summary>
		public IEnumerable<string> HeadersInLowerCase
		{
			get { return this.Select(h => h.Header.ToLower()); }
		}

		/// <summary>
		/// Makes a copy of this object
		/// </summary>
		/// <returns></returns>
		public WebRequestHeaderCollection Clone()
		{
			// Each header is cloned, so the new collection shares no header objects with this one.
			return new WebRequestHeaderCollection(this.Select(h => h.Clone()));
		}

		public void GenerateDocumentation(Step step)
		{
			Documentation.Table table = new Documentation.Table(2);
			// The first row is the column heading, and each header then adds one row below it.
			table.AddRow("Header", "Value");

			foreach(WebRequestHeader header in this)
			{
				table.AddRow(new Paragraph(header.Header),
					new Paragraph(header.Value.ToString(string.Empty, "Parameter", true, string.Empty)));
			}

			step.Items.Add(table);
		}

	}

	public class WebRequestHeaderComparer : IEqualityComparer<WebRequestHeader>
	{
		public bool Equals(WebRequestHeader x, WebRequestHeader y)
		{
			// A null on either side, including both sides, never counts as equal.
			if(x == null || y == null)
				return false;

			if(x.Header != y.Header)
				return false;

			if(x.Value != null && !x.Value.Equals(y.Value))
				return false;

			return true;
		}

		public int GetHashCode(WebRequestHeader obj)
		{
			// Hashes on Header alone, which is consistent with Equals because equal headers always
			// have identical names; a null name hashes to 0.
			return obj.Header == null ? 0 : obj.Header.GetHashCode();
		}
	}

}
