using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// Encapsulates a name of a table with optional schema
	/// </summary>
	public class DbTable
	{
		/// <summary>
		/// Indicates that a table is missing in the database
		/// </summary>
		private bool missing = false;
		/// <summary>
		/// Indicates that a table was specified by name rather than selected in a database
		/// </summary>
		private bool pinned = false;
		private string schema = string.Empty;
		private string name = string.Empty;

		public DbTable()
		{
		}

		public DbTable(string schema, string name)
		{
			// Null becomes empty, so IsEmpty, IsSchemaEmpty and FullName never see null.
			Schema = schema ?? string.Empty;
			Name = name ?? string.Empty;
		}

		public DbTable(string fullName)
		{
			// A null or empty full name leaves both parts empty, so IsEmpty is true.
			if (!string.IsNullOrEmpty(fullName))
			{
				// Splits at the first dot only: "dbo.my.table" gives schema "dbo" and name
				// "my.table"; ".t" gives an empty schema and name "t".
				int index = fullName.IndexOf(".");
				if (index > -1)
				{
					Schema = fullName.Substring(0, index);
					Name = fullName.Substring(index + 1);
				}
				else
				{
					Schema = string.Empty;
					Name = fullName;
				}
			}
			
		}

		/// <summary>
		/// Sets or gets name of schema
		/// </summary>
		public string Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		/// <summary>
		/// Sets or gets name of table without schema
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Indicates whether a table is missing in the database of not. 
		/// The thing is that maptasks normally have properties IsMissing/loadInto.missing/loadInto.pinned set to
		/// false and only if a maptask cannot find the necessary table in a database, while trying to load data into it, 
		/// it sets its missing property to true. After that a message about the table missing is displayed in the diagnostic output
		/// </summary>
		public bool IsMissing
		{
			get { return missing; }
			set { missing = value; }
		}

		/// <summary>
		/// Indicates whether a common task of maptask can modify parameters of a dbOperation or not
		/// </summary>
		public bool IsPinned
		{
			get { return pinned; }
			set { pinned = value; }
		}

		public bool IsEmpty
		{
			get => string.IsNullOrEmpty(Name);
		}

		public bool IsSchemaEmpty
		{
			get => string.IsNullOrEmpty(Schema);
		}

		public string FullName
		{
			get => FormatFullName(Schema, Name); 
		}

		/// <summary>
		/// Returns the name of a table with '<missing> ' prefix if it is missing in the database
		/// </summary>
		public string DisplayName
		{
			get { return ContractsUtil.FormatAsMissing(FullName, IsMissing); }
		}

		/// <summary>
		/// Compares FullName only and ignores IsMissing and IsPinned. Schema "a" with name "b"
		/// equals an empty schema with name "a.b". A null argument throws NullReferenceException.
		/// </summary>
		public static bool Equals(DbTable t1, DbTable t2)
		{
			return t1.FullName == t2.FullName;
		}

		public override string ToString()
		{
			return FullName; 
		}
		
		public void Read(XElement data)
		{
			// Only name and schema round-trip; IsMissing and IsPinned are not restored by Read or
			// written by Save.
			Name = XmlUtil.GetXAttributeValue(data, "name", true);
			Schema = XmlUtil.GetXAttributeValue(data, "schema", true);
		}
		
		public void Save(XElement data)
		{
			data.Add(
				XmlUtil.CreateAttribute("name", Name),
				XmlUtil.CreateAttribute("schema", Schema)
			);
		}

		public static string FormatFullName(string schema, string name)
		{
			// ("dbo", "t") gives "dbo.t" and ("", "t") gives "t". No quoting is added, so dots
			// inside the parts stay ambiguous.
			if (!string.IsNullOrEmpty(schema))
			{
				return schema + "." + name;
			}
			else
				return name;
		}
	}
}
