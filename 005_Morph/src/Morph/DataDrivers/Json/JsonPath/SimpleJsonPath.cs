using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Json.JsonPath
{
	/// <summary>
	/// Parsed form of a restricted JSON path made only of dot-separated property names and empty
	/// "[]" array selectors; no indexes, filters or wildcards.
	/// </summary>
	public class SimpleJsonPath
	{
		#region Private Fields

		/// <summary>
		/// Records whether the text began with "$", so ToPath can reproduce the original form by
		/// default.
		/// </summary>
		public readonly bool _PrefixedWithRoot;
		private readonly IPathPart[] pathParts;
		private readonly ISimpleJsonPathPointer pathParts_FirstPointer;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the entity using specified path parts array
		/// </summary>
		/// <param name="prefixedWithRoot">Whether or not the original JSON Path was prefixed with $ (root node)</param>
		/// <param name="pathItems">Path items to initialize</param>
		private SimpleJsonPath(bool prefixedWithRoot, IPathPart[] pathItems)
		{
			if (pathItems == null) { throw new ArgumentNullException(nameof(pathItems)); }

			this._PrefixedWithRoot = prefixedWithRoot;
			this.pathParts = pathItems;

			// A root path has no parts, so it has no pointer chain and FirstPathPartPointer is
			// null.
			this.pathParts_FirstPointer =
				this.IsRootPath ? null :
					new SimpleJsonPathPointer(pathParts, 0);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Whether this instance describes a root node path or not
		/// </summary>
		public bool IsRootPath => this.pathParts.Length == 0;

		private IPathPart LastPathPart()
		{
			return
				IsRootPath ? null :
				pathParts[pathParts.Length - 1];
		}

		/// <summary>
		/// Whether the last part of this path is a property name or not
		/// </summary>
		public bool IsPropertyPath => this.LastPathPart() is PropertyPathPart;

		/// <summary>
		/// Whether the last part of this path is an array selector or not
		/// </summary>
		public bool IsArrayPath => this.LastPathPart() is ArrayPathPart;

		/// <summary>
		/// Does this path contain an array path selector?
		/// </summary>
		public bool HasArraySelector => Array.Exists(pathParts, p => p is ArrayPathPart);

		/* Each part of the path is wrapped in a pointer node
		 * (this enables next part of the path to access its siblings or other useful info).
		 * The "sibling" property is accessed through this pointer.
		 * Root and leaf nodes are accessed through properties that are outside of the
		 * general iteration (FirstPathPartPointer and IsLastPart property of the pointer object) */

		/// <summary>
		/// First pointer to MoveNext() on SimpleJsonPath
		/// </summary>
		public ISimpleJsonPathPointer FirstPathPartPointer => this.pathParts_FirstPointer;

		#endregion

		#region Private methods

		private class PropertyPathPart : IPathPart
		{
			private string _propName;

			public PropertyPathPart(string name)
			{
				StringUtil.EnsureNonEmptyStringArgument(name, nameof(name));
				UpdatePropName(name);
			}

			public string GetPropertyName() => this._propName;

			private void UpdatePropName(string name)
			{
				this._propName = name;
			}

            public bool TryGetPropertyName(out string propName)
            {
				propName = GetPropertyName();
				return true;
            }


            #region ToPath() method

            public string ToPath() => GetPropertyName();

			#endregion
		}

		private class ArrayPathPart : IPathPart
		{
			public ArrayPathPart()
			{
			}

			public bool TryGetPropertyName(out string propName)
			{
				propName = default;
				return false;
			}

			#region ToPath() method

			public string ToPath() => "[]";

            #endregion
        }

		/// <summary>
		/// Pointer node that is used to expose access to actual PathItem nodes shifting the internal state (SimpleJsonPath)
		/// </summary>
		private class SimpleJsonPathPointer : ISimpleJsonPathPointer
		{
			#region Private vars

			private IPathPart m_PathPart;
			private readonly ISimpleJsonPathPointer m_NextPart;

			#endregion

			#region constructor

			/// <summary>
			/// Builds the whole chain eagerly and recursively from index to the end; the last
			/// pointer has no next pointer, which is how IsLastPart is decided.
			/// </summary>
			public SimpleJsonPathPointer(IPathPart[] path, int index)
			{
				if (path.Length == 0) { throw new ArgumentException("SimpleJsonPath has 0 Items: LastPart cannot be initialized", nameof(path)); }

				this.m_PathPart = path[index];
				bool isLastPart = (index == path.Length - 1);
				this.m_NextPart = (!isLastPart) ? new SimpleJsonPathPointer(path, index + 1) : null;
			}

			#endregion

			#region ISimpleJsonPathPointer

			public ISimpleJsonPathPointer NextPartPointer => this.m_NextPart;

			public bool IsLastPart => NextPartPointer == null;

			public bool IsPropertyPart => this.m_PathPart is PropertyPathPart;
			public bool IsArrayPart => this.m_PathPart is ArrayPathPart;

			public bool TryGetPropertyName(out string propName)
            {
				return m_PathPart.TryGetPropertyName(out propName);
            }

            #endregion
        }

		#endregion

		public interface IPathPart
		{
			/// <summary>
			/// Gets property name or special array operator, if any
			/// </summary>
			/// <param name="propName">if Path part is a property name, gets the property name</param>
			/// <returns>Whether or not this path part is a property name</returns>
			bool TryGetPropertyName(out string propName);

			string ToPath();
		}

		#region Public Methods

		/// <summary>
		/// Tries getting the last property name (e.g. "name" in "$.customers.orders.name")
		/// </summary>
		/// <param name="propertyName">out param holding the name of the property</param>
		/// <returns>Whether last part of this path is a property name or not</returns>
		public bool TryGetLastPropertyName(out string propertyName)
		{
			if (this.IsPropertyPath)
			{
				var p = LastPathPart() as PropertyPathPart;
				propertyName = p.GetPropertyName();
				return true;
			}

			propertyName = null;
			return false;
		}

		/// <summary>
		/// Gets parent path
		/// </summary>
		/// <returns>
		/// Parent json path instance or null if this path is a root path
		/// </returns>
		public SimpleJsonPath GetParentPath()
		{
			if (this.IsRootPath) { return null; }

			// The parent drops only the last part and keeps the root-prefix flag. Example:
			// "$.a[].b" gives "$.a[]", and a single-part path gives a root path.
			var pathItemsCopy = new IPathPart[this.pathParts.Length - 1];
			Array.Copy(this.pathParts, pathItemsCopy, this.pathParts.Length - 1);

			return new SimpleJsonPath(this._PrefixedWithRoot, pathItemsCopy);
		}

		/// <summary>
		/// Converts this JSON path back to string
		/// </summary>
		/// <param name="prependRootPath">Whether or not to prepend the root node in the final path</param>
		/// <returns>New JSON path</returns>
		public string ToPath(bool? prependRootPath = null)
		{
			var sb = new StringBuilder();

			if (prependRootPath == null)
			{
				prependRootPath = this._PrefixedWithRoot;
			}

			if (prependRootPath.Value)
			{
				sb.Append('$');
			}

			for (int i = 0; i < this.pathParts.Length; i++)
			{
				var pathObj = this.pathParts[i];
				// A property gets a leading dot unless it is the first part of a path written
				// without "$". Example: parts a, [], b give "$.a[].b" with the root and "a[].b"
				// without it.
				if (pathObj is PropertyPathPart && (prependRootPath.Value || i > 0))
				{
					sb.Append('.');
				}

				sb.Append(pathObj.ToPath());
			}

			return sb.ToString();
		}

		#endregion

		#region Public static methods

		/// <summary>
		/// Parse a JSON path into SimpleJsonPath object, unrecognized format
		/// or object names cause errors to be thrown
		/// </summary>
		/// <param name="jsonPath">JSON Path being parsed</param>
		/// <returns>Simple JSON path object</returns>
		public static SimpleJsonPath Parse(string jsonPath)
		{
			var (prefixedWithRoot, parts) = Parse_internal(jsonPath);

			return new SimpleJsonPath(prefixedWithRoot, parts.ToArray());
		}

		#endregion

		#region Parsing helper methods

		/// <summary>
		/// JSONpath is separated into the following general categories:
		/// 1, PropertyNames e.g. $.x.y.z
		/// - propety names, each property name is separated by a DOT
		/// 
		/// 2, Array item[] path selector, such as $.x.y.z[] or $.x.y.z[].other or $.x.y.z[].other[] or $.x.y.z[].other[][] ... etc.
		/// - property names rules apply
		/// </summary>
		/// <param name="jsonPath">Json path to parse</param>
		/// <returns>Parsed path object</returns>
		private static (bool PrefixedWithRoot, List<IPathPart> Parts) Parse_internal(string jsonPath)
		{
			// Null is rejected; an empty or blank string parses as the root path with no parts.
			if (jsonPath == null) { throw new ArgumentNullException($"{nameof(jsonPath)}. If you wish to pass in an empty path, please use string.Empty;"); }

			List<IPathPart> Result = new List<IPathPart>();

			jsonPath = jsonPath.Trim(); // Remove outer white space

			var prefixedWithRoot = false;
			if (jsonPath.Length > 0)
			{
				// A leading "$" only sets the flag; the root marker is stripped before the parts
				// are read.
				prefixedWithRoot = (jsonPath[0] == '$');

				{
					// JSON Path cannot start with DOT
					if (jsonPath[0] == '.')
					{
						throw new Exception($"Invalid JSON Path=\"{jsonPath}\"");
					}
				}

				jsonPath = JsonPathHelper.StripRoot(jsonPath);
			}

			bool isFirstPath = true;
			// Each step consumes its part from the front of the remaining text, so the loop ends
			// once all text is consumed or throws on the first unreadable part.
			while (jsonPath.Length > 0)
			{
				var pair = GetNextPrimaryPathPart(ref jsonPath, isFirstPath);
				Result.Add(pair);
				isFirstPath = false;
			}

			return (prefixedWithRoot, Result);
		}

		private static IPathPart GetNextPrimaryPathPart(ref string jsonPath, bool isFirstPath)
		{
			if (IsArraySelector(jsonPath))
			{
				return ExtractArraySelector(ref jsonPath);
			}
			
			if (IsPropertyPathStart(jsonPath, isFirstPath))
			{
				return ExtractPropertyPath_andHandleDotSuffix(ref jsonPath, isFirstPath);
			}

			throw new Exception($"Invalid JSON Path=\"{jsonPath}\"");
		}

		private static IPathPart ExtractArraySelector(ref string jsonPath)
		{
			// Only the empty selector is accepted; "[0]" or "[*]" fail here.
			if (!jsonPath.StartsWith("[]")) { throw new Exception($"Invalid JSON Path=\"{jsonPath}\""); }

			// Move past the array selector chars to the next index or property path
			jsonPath = jsonPath.Substring(2);

			return new ArrayPathPart();
		}

		private static IPathPart ExtractPropertyPath_andHandleDotSuffix(ref string jsonPath, bool isFirstPath)
		{
			bool foundEnd = false;
			int end;
			char c;

			// Later parts start with the separating dot, which is skipped; the first part has
			// none.
			int start = isFirstPath ? 0 : 1;

			// Iterate through the rest of the JSON path to look for first char which 
			// is not part of property path identifier
			for (end = start; (!foundEnd);)
			{
				if (end >= jsonPath.Length)
				{
					foundEnd = true;
					continue;
				}

				c = jsonPath[end];
				switch (c)
				{
					case '.':
						foundEnd = true;
						break;

					case '[':
						foundEnd = true;
						break;

					// Spaces are rejected anywhere inside a name, though outer spaces were trimmed
					// earlier.
					case ' ':
						throw new Exception($"Invalid JSON Path=\"{jsonPath}\". The JSON Path Parser doesn't currently support spaces in path.");

					case ']':
						throw new Exception($"Invalid JSON Path=\"{jsonPath}\". Unmatched Closing Bracket={jsonPath[end]}");

					default:
						end++;
						break;
				}// End Switch
			}// End For

			int propNameLength = end - start;

			// Verify that property name length is not 0
			if (propNameLength == 0)
			{
				throw new Exception($"Invalid JSON Path=\"{jsonPath}\"");
			}

			var propName = jsonPath.Substring(start, propNameLength);

			// Cut remaining string and return
			jsonPath = jsonPath.Substring(end);
			return new PropertyPathPart(propName);
		}

		private static bool IsArraySelector(string jsonPath)
		{
			return jsonPath.Length >= 1 && jsonPath[0] == '[';
		}

		private static bool IsPropertyPathStart(string jsonPath, bool isFirstPath)
		{
			if (jsonPath.Length == 0) { return false; }

			// First path can skip DOT, depends on whether Json path starts with root $ or not
			if (jsonPath[0] == '.' && isFirstPath) { return false; }

			// Rest of the path must start with DOT, e.g. $.something.other.last
			if (jsonPath[0] != '.' && !isFirstPath) { return false; }

			return true;
		}

		#endregion
	}
}
