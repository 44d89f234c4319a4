using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
	/// <summary>
	/// Represents a collection of table (model) objects.
	/// </summary>
	/// <remarks>
	/// Based on KeyedCollection to speed up lookups.
	/// </remarks>
	public class TableCollection : KeyedCollection<String, Table>, IXmlPersistable
	{
		public TableCollection() 
		{ }

		public TableCollection(Group group)
		{
			Group = group;
		} //TableCollection

		public TableCollection(Group group, IEnumerable<Table> items)
		{
			Group = group;

			foreach (var item in items)
			{
				this.Add(item);
			} //foreach
		} //TableCollection

		#region Group
		private Group _group;

		public Group Group
		{
			get { return _group; }
			set { _group = value; }
		}
		#endregion

		/// <summary>
		/// Tables are keyed by Name, so renaming a table that is in the collection must go through
		/// ChangeKey or lookups by name stop matching.
		/// </summary>
		protected override String GetKeyForItem(Table item)
		{
			return item.Name;
		} //GetKeyForItem

		public IEnumerable<String> Names
		{
			get
			{
				return this.Select(i => i.Name);
			} //get
		} //Names

		/// <summary>
		/// Egy hibaertek nelkuli FindItemByKey
		/// </summary>
		public Table FindByKey(String key)
		{
			// The null check is needed because KeyedCollection.Contains throws on a null key.
			if ((key != null) && Contains(key))
			{
				return this[key];
			}
			else
			{
				return null;
			}
		} //FindByKey

		public Boolean KeyExists(String key)
		{
			return Contains(key);
		} //KeyExists

		protected override void InsertItem(int index, Table item)
		{
			// Duplicate names are rejected before the base class sees them.
			if (Contains(item.Name))
			{
				throw new Exception("A table cannot be added, because a table with the specified name already exists.");
			}

			if (Group != null)
			{
				// Tables adopt the collection's group only when one is set; otherwise their own
				// group is kept.
				item.Group = Group;
			} //if

			base.InsertItem(index, item);
		} //InsertItem

		public void ChangeKey(Table item, String newKey)
		{
			ChangeItemKey(item, newKey);
		} //ChangeKey

		/// <summary>
		///	Reads distant references, i.e. that would refer to a certain table, but cannot because at reading time, it is not available.
		/// </summary>
		public void ReadReferences()
		{
			foreach (Table table in this)
			{
				table.ReadReferences();
			} //foreach
		} //ReadReferences

		/// <summary>
		/// Load the tables of this collection, from the provided XML element.
		/// </summary>
		public void Read(XElement data)
		{
			// Replaces all contents; a duplicate name in the XML throws midway and leaves the
			// tables read so far.
			Clear();

			foreach (XElement item in data.Elements())
			{
				Table tableObj = new Table();
                      
				tableObj.Read(item);

				Add(tableObj);
			} //foreach
		} //Read

		public XElement Save(String name)
		{
			XElement data = new XElement(name);

			// Written in name order, so the output does not depend on insertion order.
			foreach (Table tableItem in this.OrderBy(i => i.Name))
			{
				data.Add(tableItem.Save("Table"));
			}

			return data;
		} //Save

		public TableCollection Clone(Group tab)
		{
			// The clones are assigned to the given group as they are inserted.
			return new TableCollection(tab, this.Select(i => i.Clone()));
		} //Clone
	} //TableCollection
}
