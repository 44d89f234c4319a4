using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Morph.DataDrivers.Xml
{
	/// <summary>
	/// Utility class used for xml namespaces management
	/// </summary>
	public class XmlDocumentNamespaces
	{
		private Dictionary<string, string> namespaces;
		private string artificialPrexixForDefaultNamespace;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlDocumentNamespaces"/> class
		/// </summary>
		/// <param name="document"><see cref="XDocument"/> object</param>
		/// <param name="nameTable"><see cref="XmlNameTable"/> object</param>
		public XmlDocumentNamespaces(XDocument document, XmlNameTable nameTable)
		{
			namespaces = GetNamespaces(document);
			// The "xml" prefix is always in scope in XPath, so a count of 1 means no declared
			// namespaces.
			HasNamespaces = namespaces.Count() > 1; // always includes "xml" namepsace
			HasDefaultRootNamespace = document.Root.GetDefaultNamespace() != XNamespace.None;
			DefaultRootNamespace = HasDefaultRootNamespace ? document.Root.GetDefaultNamespace().NamespaceName : null;
			bool defaultNamespaceExists = namespaces.ContainsKey("");
			// The empty key marks a default namespace; XPath cannot select unprefixed names in it,
			// so it needs a real prefix.
			artificialPrexixForDefaultNamespace = defaultNamespaceExists ? GenerateArtificialPrefixForDefaultNamesapce(namespaces) : null;
			Manager = CreateNamespaceManager(namespaces, artificialPrexixForDefaultNamespace, nameTable);
		}

		///<summary>Is <c>true</c> if the parsed document has any namespaces, <c>false</c> otherwise</summary>
		public bool HasNamespaces { get; private set; }
		/// <summary>Is <c>true</c> if the parsed document has a namespace declared by default in the root element, <c>false</c> otherwise</summary>
		public bool HasDefaultRootNamespace { get; private set; }
		/// <summary>
		/// Returns namespace of a root element if <see cref="HasDefaultRootNamespace"/> is <c>true</c>,
		/// returns <c>null</c> otherwise
		/// </summary>
		public string DefaultRootNamespace { get; private set; }
		/// <summary>Returns <see cref="XmlNamespaceManager"/> configured for usage with XPath/XQuery</summary>
		public XmlNamespaceManager Manager { get; private set; }

		/// <summary>Returns all namespaces present in <paramref name="node"/></summary>
		public static Dictionary<string, string> GetNamespaces(XNode node)
		{
			// Keeps each namespace node only where it differs from the grandparent's set, so
			// inherited declarations are not repeated per element. XPath 1.0 has no distinct-values
			// (the query threw); the Distinct below removes the repeats.
			var result = node.XPathEvaluate("//namespace::*[not(. = ../../namespace::*)]") as IEnumerable<object>;
			// A prefix bound to different URIs in different elements keeps only the first URI met.
			// A default declaration (xmlns="...") comes back as an attribute named "xmlns" with no
			// namespace; it is keyed by the empty prefix, which the code below reads for it.
			return result == null ? new Dictionary<string, string>() :
				result.Distinct().Cast<XAttribute>()
					.ToLookup(n => n.Name.Namespace == XNamespace.None ? string.Empty : n.Name.LocalName, n => n.Value)
					.ToDictionary(g => g.Key, g => g.First());
		}

		/// <summary>
		/// Tries defaultns1, defaultns2 and so on, skipping any prefix the document already
		/// declares, up to 1000 attempts before throwing.
		/// </summary>
		private static string GenerateArtificialPrefixForDefaultNamesapce(Dictionary<string, string> namespaces)
		{
			int fakePrefixCount = 1;
			const int MaxFakePrefixCount = 1000;
			while (fakePrefixCount <= MaxFakePrefixCount)
			{
				var fakePrefix = $"defaultns{fakePrefixCount++}";
				if (namespaces.ContainsKey(fakePrefix))
					continue;
				return fakePrefix;
			}
			throw new Exception("Failed to generate a name for artificial prefix data" +
				$"using {MaxFakePrefixCount} attempts");
		}

		/// <summary>
		/// Updates <paramref name="xpath"/> in order to make it selectable when
		/// it has no prefix either explicit or artificial declared for a default element namespace
		/// </summary>
		public string AddArtificialPrefixToXPath(string xpath)
		{
			if (!HasDefaultRootNamespace)
				return xpath;
			// Inserts the artificial prefix after every slash that starts a step, so "/a//b"
			// becomes "/p:a/p:/p:b" and "//" gets a prefixed empty step. Already-prefixed steps
			// such as "/x:a" are prefixed again.
			return Regex.Replace(xpath, @"(?<=/)(?=/|$|\[|@|\.\.|[a-zA-Z_]|\*)", $"{artificialPrexixForDefaultNamespace}:");
		}

		/// <summary>Initializes a new instance of the <see cref="XmlNamespaceManager"/> type</summary>
		/// <param name="namespaces">Dictionary of prefixes and namespaces that are to be added</param>
		/// <param name="artificialPrexixForDefaultNamespace">
		/// Prefix that will be associated with default namespace. May be <c>null</c> if
		/// there are no prefixes for default namespace</param>
		/// <param name="nameTable"><see cref="XmlNameTable"/> object</param>
		public static XmlNamespaceManager CreateNamespaceManager(Dictionary<string, string> namespaces,
			string artificialPrexixForDefaultNamespace, XmlNameTable nameTable)
		{
			var manager = new XmlNamespaceManager(nameTable);
			foreach (var item in namespaces)
			{
				var prefix = item.Key;
				// The xml prefix is predeclared in XmlNamespaceManager and may not be added again.
				if (item.Key == "xml")
					continue;
				// The default namespace is registered under the artificial prefix because XPath
				// treats unprefixed names as having no namespace.
				if (item.Key == "")
				{
					if (string.IsNullOrEmpty(artificialPrexixForDefaultNamespace))
						throw new ArgumentException("Prefix has not been specified for random namespace");
					prefix = artificialPrexixForDefaultNamespace;
				}
				manager.AddNamespace(prefix, item.Value);
			}
			return manager;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (!(obj is XmlDocumentNamespaces other))
				return false;
			// Two documents must agree on these before their namespace maps are compared;
			// differing artificial prefixes would make the same XPath mean different things.
			if (HasNamespaces != other.HasNamespaces ||
				HasDefaultRootNamespace != other.HasDefaultRootNamespace ||
				artificialPrexixForDefaultNamespace != other.artificialPrexixForDefaultNamespace)
			{
				return false;
			}
			if (!HasNamespaces)
				return true;
			// Dictionary order is not defined, so both maps are sorted by prefix before comparing.
			return namespaces.OrderBy(p => p.Key).SequenceEqual(other.namespaces.OrderBy(p => p.Key));
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Equal instances may return different hash codes, so these objects cannot serve as
			// dictionary keys by value.
			return base.GetHashCode();
		}
	}
}
